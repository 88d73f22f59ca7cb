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
        /// <summary>The answer parsed: JSON objects as nested Dictionary&lt;string, object&gt;.</summary>
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
        /// <summary>The picture for a picture request, else null.</summary>
        Texture2D Texture { get; }
    }

    internal sealed class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public Texture2D Texture { get; set; }
    }
}
