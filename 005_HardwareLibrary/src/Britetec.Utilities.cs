// Britetec.Utilities, which 005 imports, is the updater library (007) under another name: its
// namespace there is Utilities. Its types are named here for this library's files; the namespace
// itself holds no type of its own beyond the marker below, which only makes it exist.
global using BritetecAssembly = global::Utilities.BritetecAssembly;
global using SoftwareUpdate = global::Utilities.SoftwareUpdate;

namespace Britetec.Utilities
{
    internal static class UpdaterLibrary
    {
    }
}
