/*
 * Turns server status codes into a client-side error type and answers whether a request succeeded.
 * Status codes missing from the table become UnknownError. Types with no status code, such as
 * NotConnected, arise only through the Type constructor. Only NoError counts as success.
 */
using System;
using System.Collections.Generic;

namespace FenbeTec
{
  public class RequestError
  {
    /// <summary>
    /// Server status code to error type. Enum values are sequential and unrelated to these codes:
    /// status 2 maps to AuthenticationFail, whose enum value is 4.
    /// </summary>
    private static Dictionary<int, Type> _StatusToError = new Dictionary<int, Type>()
    {
      { 0, Type.NoError },
      { 2, Type.AuthenticationFail },  // Client can display "Wrong username or password" to the user
      { 3, Type.InvalidPayload },
      { 5, Type.DeveloperAuthenticationFail },
      { 12, Type.XmlPayloadError },
      { 200, Type.ReadOnlyPermission },
      { 211, Type.NameBlank },
      { 213, Type.NameTooLong },
      { 214, Type.AlreadyExists },
      { 218, Type.DirectoryDoesNotExist },
      { 219, Type.FileDoesNotExist },
      { 220, Type.GeneralFileError },
      { 221, Type.FileExceedsSizeLimit },
      { 224, Type.NotEnoughSpace },
      { 225, Type.InvalidUploadParameter },
      { 226, Type.UserAccountClosed },
      { 251, Type.TransactionIDDoesNotExist },
      { 250, Type.ChecksumDoesNotMatch },
      { 252, Type.InvalidTransactionID },
      { 999, Type.GeneralError },
    };

    private Type _errorType;

    public RequestError()
    {
      this._errorType = Type.NoError;
    }

    public RequestError(Type type)
    {
      this._errorType = type;
    }

    public RequestError(int statusCode)
    {
      try
      {
        // An unmapped code such as 7 throws KeyNotFoundException here and falls through to
        // UnknownError.
        this._errorType = RequestError._StatusToError[statusCode];
      }
      catch
      {
        this._errorType = Type.UnknownError;
      }
    }

    public bool Succeeded()
    {
      return (_errorType == Type.NoError);
    }

    public bool Failed()
    {
      return (!Succeeded());
    }

    public override string ToString()
    {
      return this._errorType.ToString();
    }
    
    /// <summary>
    /// An overload taking Type, not an override of object.Equals; it compares only the error type.
    /// </summary>
    public bool Equals(Type errorType)
    {
      return (this._errorType == errorType);
    }

    public enum Type
    {
      /// <summary>
      /// NoError is 0, so a default Type value means success.
      /// </summary>
      NoError = 0,

      // Client side Errors
      NotConnected,

      BadFormat,
      WrongLoginInformation,
      AuthenticationFail,
      InvalidPayload,
      DeveloperAuthenticationFail,
      XmlPayloadError,
      ReadOnlyPermission,
      NameBlank,
      NameTooLong,
      AlreadyExists,
      DirectoryDoesNotExist,
      FileDoesNotExist,
      EntryDoesNotExist,
      GeneralFileError,
      FileExceedsSizeLimit,
      NotEnoughSpace,
      InvalidUploadParameter,
      UserAccountClosed,
      ChecksumDoesNotMatch,
      TransactionIDDoesNotExist,
      InvalidTransactionID,
      GeneralError,

      ConnectionError,
      RequestCanceled,
      UnknownError,
    }
  }
}
