using UnityEngine;
using System.Collections;

/// <summary>
/// Response from server
/// </summary>
public class Response : JsonInterface
{
    //OK
    public const int CODE_OK = 200;

    //request was successful, new resource was created as a result
    public const int CODE_CREATED = 201;

    //authentication token required with this request
    public const int CODE_AUTHREQUIRED = 401;

    //This user does not have the rights to preform this action
    public const int CODE_AUTHFAILURE = 403;

    //internal server error
    public const int CODE_ERROR = 500;

    //Not modified
    public const int CODE_NOTMODIFIED = 304;

    //response status
    public int code;
    public string message;
    public int coins;

    public int user;

    public Request request;

    #region constructors

    public Response() : base()
    {
    }

    /// <summary>
    /// maps fields from passed hashtable
    /// </summary>
    /// <param name="ht">ht is supplied by mini json parser</param>
    public Response(Hashtable ht) : base(ht)
    {
    }

    public Response(Request r)
    {
        request = r;
    }

    #endregion

    /// <summary>
    /// "c" is read after "code", so when both are present "c" wins; missing keys leave code 0 and
    /// message null.
    /// </summary>
    public override void FromJson(Hashtable json)
    {
        if (json.Contains("code"))
        {
            code = (int) json["code"];
        }
        if (json.Contains("c"))
        {
            code = (int) json["c"];
        }
        if (json.Contains("message"))
        {
            message = (string) json["message"];
        }
    }

    /// <summary>
    /// Responses are only parsed; converting one to JSON throws.
    /// </summary>
    public override void ToJsonObject(Hashtable json)
    {
        throw new System.NotSupportedException();
    }

    public override string ToString()
    {
        return string.Format("[{0}: code={1}, message={2}]", base.ToString(), code, message);
    }
}
