// Stand-in for the MAPI33 library: lets the Outlook object model stand-in hand out MAPI objects (MAPIOBJECT).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Office.Interop.Outlook")]
