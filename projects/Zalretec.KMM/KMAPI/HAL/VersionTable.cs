/*
 * Holds five nullable integer numbers, each of which stays null until it is assigned.
 */
namespace Zalretec.KMAPI.HAL
{
    internal struct VersionTable
    {
        public int? IdtNr;
        public int? IddNr;
        public int? IdEveNr;
        public int? IdCmdNr;
        public int? StgNr;
    }
}
