using System.Reflection;

// The version the add-in's configuration names in the listener's type string.
[assembly: AssemblyVersion("1.0.0.1")]
