/*
 * Groups three optional integers; a default instance leaves all three null.
 */
#pragma warning disable 1591
namespace Zalretec.KMAPI.BAL.CANOpen
{
  internal struct VersionTable
  {
    public int? SdoNr;
    public int? PdoNr;
    public int? StgNr;
  }
}
