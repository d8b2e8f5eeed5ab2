using System.Runtime.CompilerServices;

// HardwareLibrary.Hatzfana is this library's OldHatzpana under the name the suite calls it by.
[assembly: InternalsVisibleTo("HardwareLibrary")]
