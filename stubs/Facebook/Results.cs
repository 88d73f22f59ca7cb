// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the login and graph results handed to callbacks.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult
    {
        /// <summary>Null on success, else what went wrong.</summary>
        string Error { get; }
        /// <summary>The answer as JSON text.</summary>
        string RawResult { get; }
        /// <summary>The answer parsed: JSON objects as nested Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;.</summary>
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        /// <summary>The token of the signed-in account, null when the login did not succeed.</summary>
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        /// <summary>The picture for a picture request, else null.</summary>
        Texture2D Texture { get; }
    }

    internal class ResultBase : IResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public bool Cancelled { get; set; }
    }

    internal sealed class LoginResult : ResultBase, ILoginResult
    {
        public AccessToken AccessToken { get; set; }
    }

    internal sealed class GraphResult : ResultBase, IGraphResult
    {
        public Texture2D Texture { get; set; }
    }
}
