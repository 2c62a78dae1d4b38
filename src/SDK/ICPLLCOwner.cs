/*
 * The driver that owns the host UI lists it creates.
 */
namespace SOLNOTEC.SDK
{
  /// <summary>Marks the owner handed to every SDK list; the lists call nothing on it</summary>
  public interface ICPLLCOwner
  {
  }
}
