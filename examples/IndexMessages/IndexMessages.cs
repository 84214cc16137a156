// Example: hands the given .eml files to the store stand-in's database folder, brings the index of
// that database up to date and prints its statistics.
// Start: IndexMessages <store folder> <index folder> <message.eml>... (with StoreServer serving
// the store folder at the addresses of IndexMessages.exe.config)
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BradaTro.Search.Base;
using BradaTro.Search.Core;

namespace IndexMessages
{
    public static class IndexMessages
    {
        private const string DbGuid = "6f1c2a4e-0b7d-4c55-9a51-2d3c1e0f9a10";

        static void Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable("INDEX_TRACE") != null)
            {
                Trace.Listeners.Add(new ConsoleTraceListener());
            }
            string databaseFolder = Directory.CreateDirectory(Path.Combine(args[0], DbGuid)).FullName;
            int id = Directory.GetFiles(databaseFolder, "*.eml").Length;
            foreach (string file in args.Skip(2))
            {
                File.Copy(file, Path.Combine(databaseFolder, ++id + ".eml"));
            }

            Index index = new Index(DbGuid, "Example", args[1], false);
            index.Initialise(false);
            // A new index reads the store in bulk until a pass finds nothing left; later runs
            // synchronise a batch a pass until a pass adds nothing.
            uint count;
            do
            {
                count = index.Statistics.ItemCount;
            }
            while (!index.Synchronise() || index.Statistics.ItemCount != count);

            IndexStatistics statistics = index.Statistics;
            Console.WriteLine("{0} messages indexed, index size {1} bytes", statistics.ItemCount, statistics.IndexSizeBytes);
        }
    }
}
