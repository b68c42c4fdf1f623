/*
 * Defines the parser lifecycle and the data carriers that the site parsers fill. A ParserBase
 * starts in PreInit; Init moves it to Process and then runs the subclass's InternalInit, which
 * ends by setting Success or by recording an Error. Warnings and errors build up in one list
 * exposed through Errors, and every status assignment raises StatusChanged.
 */
using CalleNix.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CalleNix.Interfaces
{
    public abstract class ParserBase : IParser
    {
        ParseStatus status;
        List<ParseExeption> parseExeptions;

        public abstract bool CanParseThisURL(SiteCrawlParams crawlParam);

        public abstract string ToolName { get; }

        internal abstract void InternalInit(SiteCrawlParams crawlParam);

        public event EventHandler StatusChanged;

        public ParserBase()
        {
            status = ParseStatus.PreInit;
            parseExeptions = new List<ParseExeption>();
        }

        public void Init(SiteCrawlParams crawlParam)
        {
            // Process is set before InternalInit so that listeners see the parse start, and the
            // status calls made by InternalInit come after it and win.
            SetStatus(ParseStatus.Process);
            InternalInit(crawlParam);
        }

        public ParseStatus Status
        {
            get
            {
                return status;
            }
            protected set
            {
                status = value;
                // Raised on every assignment, even when the value does not change.
                if (StatusChanged != null)
                {
                    StatusChanged(this, new EventArgs());
                }
            }
        }

        public ParseExeption[] Errors
        {
            get
            {
                // Returns a copy, so callers cannot add to or clear the parser's list.
                return parseExeptions.ToArray();
            }
        }

        public void SetStatus(ParseStatus p_status)
        {
            this.Status = p_status;
        }

        public void SetStatus(ParseExeption FaildDetails)
        {
            // Only Error-level entries change the status. A Warning is recorded while the status
            // stays as it was, so a later SetStatus(Success) still marks the parse as succeeded.
            if (FaildDetails.Level == ExeptionLevel.Error)
            {
                Status = ParseStatus.Error;
            }
            parseExeptions.Add(FaildDetails);
        }

        /// <summary>
        /// Copies the messages of an inner parser that has run onto this one, at their own levels,
        /// and tells whether the inner parse ended in Error.
        /// </summary>
        internal bool copy_errors_of(ParserBase inner)
        {
            foreach (ParseExeption err in inner.Errors)
                SetStatus(new ParseExeption(err.Level, err.ErrorDetails));
            return inner.Status == ParseStatus.Error;
        }
    }

    public class Artists
    {
        public Artists(string p_FullSourceName)
        {
            this.FullSourceName = p_FullSourceName;
        }
        public string[] SourceUniqueID { get; set; }
        public string FullSourceName { get; set; }
    }

    public class ParseExeption
    {
        System.Exception exception;

        /// <summary>
        /// Without an exception, the one message fills both ErrorDetails and UserMessage.
        /// </summary>
        public ParseExeption(ExeptionLevel level, string userMessage)
        {
            Level = level;
            ErrorDetails = userMessage;
            UserMessage = userMessage;
        }

        public ParseExeption(System.Exception ex, string errorUserMessage)
        {
            this.exception = ex;
            Level = ExeptionLevel.Error;
            // ToString gives the exception type, message and stack trace for the details, while
            // UserMessage holds the short text.
            ErrorDetails = ex.ToString();
            UserMessage = errorUserMessage;
        }

        public ParseExeption(System.Exception ex)
        {
            this.exception = ex;
            Level = ExeptionLevel.Error;
            ErrorDetails = ex.ToString();
            UserMessage = ex.Message;
        }
        public ExeptionLevel Level { get; set; }
        public string ErrorDetails { get; set; }
        public string UserMessage { get; set; }
    }

    public class Dimensions
    {

        public Dimensions()
        {
        }
        /// <summary>
        /// Nullable sizes let a missing height, width or depth stay null instead of 0.
        /// </summary>
        public Dimensions(Units unit, float? h, float? w, float? d)
        {
            this.Unit = unit;
            this.H = h;
            this.W = w;
            this.D = d;
        }

        public Units Unit { get; set; }
        public float? H { get; set; }
        public float? W { get; set; }
        public float? D { get; set; }
    }

    public class SiteCrawlParams
    {
        public bool IsAutomatic { get; set; }
        public Uri Url { get; set; }
        public bool CollectLessThanPriceLimit { get; set; }
        public CrawlType Type { get; set; }
        public CookieCollection Cookies { get; set; }
        public byte[] PostData { get; set; }
    }
}
