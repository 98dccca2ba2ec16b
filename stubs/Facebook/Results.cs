// Stands in for the Facebook SDK for Unity's result types and delegates (namespace Facebook.Unity).
// Plain stand-in: a result carries the raw JSON the stand-in FB answered with.
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>Called when FB.Init has finished.</summary>
    public delegate void InitDelegate();

    /// <summary>Called when the SDK shows or hides the game.</summary>
    public delegate void HideUnityDelegate(bool isUnityShown);

    /// <summary>Called with the result of an FB call.</summary>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>HTTP verb of a Graph API call.</summary>
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    /// <summary>Common part of every FB result.</summary>
    public interface IResult
    {
        string Error { get; }

        string RawResult { get; }
    }

    /// <summary>Result of FB.API.</summary>
    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    /// <summary>Result of a login.</summary>
    public interface ILoginResult : IResult
    {
    }

    /// <summary>Result of FB.AppRequest.</summary>
    public interface IAppRequestResult : IResult
    {
    }

    /// <summary>Result of FB.FeedShare.</summary>
    public interface IShareResult : IResult
    {
    }

    /// <summary>One result object serving every result interface.</summary>
    internal class FBResult : IGraphResult, ILoginResult, IAppRequestResult, IShareResult
    {
        public FBResult(string rawResult, string error = null)
        {
            RawResult = rawResult;
            Error = error;
        }

        public string Error { get; private set; }

        public string RawResult { get; private set; }

        public Texture2D Texture { get; set; }

        /// <summary>The raw JSON, so callers that parse the result's text get the answer.</summary>
        public override string ToString()
        {
            return RawResult;
        }
    }
}
