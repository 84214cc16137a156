using System.Runtime.CompilerServices;

// The add-in core's tests reach its internal retry and upload classes.
[assembly: InternalsVisibleTo("AddinCore.Tests")]
