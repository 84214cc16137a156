/*
 * Holds one filter as a pair of type and value strings.
 */
using System;

namespace BradaTro.GARMETIX.Agent.DataStorage {
    public class SendFilterType {
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
