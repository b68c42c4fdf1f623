using CalleNix.Interfaces;
using System;
using System.Xml.Serialization;


namespace CalleNix.Interfaces
{
    /// <summary>
    /// Parser contract: claim a crawl URL, initialize with its parameters, and report status
    /// changes and errors.
    /// </summary>
    public interface IParser
    {
        event EventHandler StatusChanged;

        bool CanParseThisURL(SiteCrawlParams crawlParam);

        string ToolName { get; }
        ParseStatus Status { get; }
        ParseExeption[] Errors { get; }

        void Init(SiteCrawlParams crawlParam);
    }
}
