/*
 * Holds localization key paths with their format arguments and turns them into display text on
 * demand. Message resolves each path through LanguageManager, fills in the matching argument array
 * with string.Format and joins the lines with newlines. Title resolves a single optional title
 * path the same way. Both results are cached after the first non-empty build, and XmlIgnore keeps
 * them out of XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProjectParadise
{
    // Class responsible to generate messages to show the user in the game
    // Send the xml path and the params to insert in the text
    [Serializable]
    public class LogData
    {
        private List<string> _messagePathList;
        private List<object[]> _messageParamList;
        private string _titlePath;
        private string _message;
        private string _title;

        /// <summary>
        /// Leaves every field null, so the lists must be assigned before Message is read, or the
        /// loop over the path list throws.
        /// </summary>
        public LogData()
        {
        }

        /// <summary>
        /// Wraps a single message: one path with its arguments and no title.
        /// </summary>
        public LogData(string messagePath, params object[] param)
        {
            _messagePathList = new List<string>();
            _messageParamList = new List<object[]>();
            _titlePath = string.Empty;
            _messagePathList.Add(messagePath);
            _messageParamList.Add(param);
        }

        /// <summary>
        /// Stores the caller's lists by reference, so changes made to them before Message is first
        /// read still show up. The parameter list needs an entry at every index of the path list.
        /// </summary>
        public LogData(List<string> messagePath, List<object[]> param)
        {
            _messagePathList = messagePath;
            _messageParamList = param;
            _titlePath = string.Empty;
        }

        public LogData(string titlePath, List<string> messagePath, List<object[]> param)
        {
            _messagePathList = messagePath;
            _messageParamList = param;
            _titlePath = titlePath;
        }

        public List<string> MessagePathList
        {
            get { return _messagePathList; }
            private set { _messagePathList = value; }
        }

        public List<object[]> MessageParamList
        {
            get { return _messageParamList; }
            private set { _messageParamList = value; }
        }

        public string TitlePath
        {
            get { return _titlePath; }
            private set { _titlePath = value; }
        }

        [XmlIgnore]
        public string Message
        {
            get
            {
                // An empty result counts as not built yet, so a message that resolves to empty
                // text is rebuilt on every read.
                if (string.IsNullOrEmpty(_message))
                {
                    _message = string.Empty;

                    for (int i = 0; i < _messagePathList.Count; i++)
                    {
                        // A path with two or three segments, such as "A/B", is passed part by part
                        // to LanguageManager.LoadText. Any other segment count leaves that line
                        // empty.
                        string[] splittedPath = _messagePathList[i].Split('/');
                        string msg = string.Empty;

                        if (splittedPath.Length == 2)
                        {
                            msg = LanguageManager.LoadText(splittedPath[0], splittedPath[1]);
                        }
                        else if (splittedPath.Length == 3)
                        {
                            msg = LanguageManager.LoadText(splittedPath[0], splittedPath[1], splittedPath[2]);    
                        }

                        string splitter = i > 0 ? "\n" : string.Empty;
                        // Example: paths "A/B" and "C/D" with arguments {5} and {} produce the
                        // first formatted line, a newline, then the second line.
                        _message += splitter + string.Format(msg, _messageParamList[i]);
                    }
                }

                return _message;
            }
        }

        [XmlIgnore]
        public string Title
        {
            get
            {
                // With no title path there is no lookup, and the stored title is returned, which
                // may be null.
                if (!string.IsNullOrEmpty(_titlePath) && string.IsNullOrEmpty(_title))
                {
                    _message = string.Empty;
                    string[] splittedPath = _titlePath.Split('/');
                    string msg = string.Empty;

                    if (splittedPath.Length == 2)
                    {
                        msg = LanguageManager.LoadText(splittedPath[0], splittedPath[1]);
                    }
                    else if (splittedPath.Length == 3)
                    {
                        msg = LanguageManager.LoadText(splittedPath[0], splittedPath[1], splittedPath[2]);
                    }

                    _title = msg;
                }

                return _title;
            }
        }
    }
}
