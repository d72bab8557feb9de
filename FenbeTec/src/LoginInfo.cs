/*
 * Immutable user ID and password; Client passes it to most requests.
 */
namespace FenbeTec
{
  public class LoginInfo
  {
    public readonly string userID;
    public readonly string password;
    
    public LoginInfo(string ID, string pwd)
    {
      this.userID = ID;
      this.password = pwd;
    }
  }
}
