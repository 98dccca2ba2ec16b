// Stands in for the Facebook SDK for Unity's result types and delegates (namespace Facebook.Unity).
// Plain stand-in: a result carries the raw JSON the stand-in FB answered with.
using System.Collections.Generic;
using System.Linq;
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

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    /// <summary>Result of FB.API.</summary>
    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }

        Texture2D Texture { get; }
    }

    /// <summary>Result of a login.</summary>
    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    /// <summary>Result of FB.AppRequest.</summary>
    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }

        IEnumerable<string> To { get; }
    }

    /// <summary>Result of FB.FeedShare.</summary>
    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    /// <summary>One result object serving every result interface.</summary>
    internal class FBResult : IGraphResult, ILoginResult, IAppRequestResult, IShareResult
    {
        public FBResult(string rawResult, string error = null)
        {
            RawResult = rawResult;
            Error = error;
            ResultDictionary = MiniJSON.Json.Deserialize(rawResult) as IDictionary<string, object>;
        }

        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled { get; set; }

        public IList<object> ResultList
        {
            get { return MiniJSON.Json.Deserialize(RawResult) as IList<object>; }
        }

        public Texture2D Texture { get; set; }

        public AccessToken AccessToken { get; set; }

        public string RequestID
        {
            get { return Field("request"); }
        }

        public IEnumerable<string> To
        {
            get
            {
                object to;
                if (ResultDictionary != null && ResultDictionary.TryGetValue("to", out to) && to is List<object>)
                {
                    return ((List<object>)to).Select(o => o.ToString()).ToList();
                }

                return new List<string>();
            }
        }

        public string PostId
        {
            get { return Field("id"); }
        }

        /// <summary>The raw JSON, so callers that parse the result's text get the answer.</summary>
        public override string ToString()
        {
            return RawResult;
        }

        private string Field(string key)
        {
            object value;
            return ResultDictionary != null && ResultDictionary.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }
    }
}
