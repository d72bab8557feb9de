/*
 * Immutable application identity; progKey's first 24 characters become the key that encrypts the
 * password at login.
 */
namespace FenbeTec
{
  public class ApplicationInfo
  {
    public readonly string sequenceID;
    public readonly string progKey;

    public ApplicationInfo(string sID, string pkey)
    {
      this.sequenceID = sID;
      this.progKey = pkey;
    }
  }
}
