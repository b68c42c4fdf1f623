using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Artcurial
{
    /// <summary>
    /// Builds result lots from the full Artcurial sale parser, keeping only each lot's URL.
    /// </summary>
    public class ArtcurialResultsEvent : ParserBase, IEvent
    {
        //from_event variable
        IEnumerable<ArtcurialResultsLot> lots = new List<ArtcurialResultsLot>();







        #region IEvent Members

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
                        
            var original_event = new ArtcurialEvent();
            // Parses the whole sale first. Each result lot keeps only its URL, so its own
            // InternalInit reads the lot page. The sale's errors are copied, and an Error ends
            // this parse.
            original_event.InternalInit(crawlParam);
            if (copy_errors_of(original_event))
                return;

            var lots_list = new List<ArtcurialResultsLot>();
            foreach (var l in original_event.Lots)
                lots_list.Add(new ArtcurialResultsLot(l.URL)); 
            
            lots = lots_list;


            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots
        {
            get { return from l in lots select (ILot)l; }
        }

        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && ArtcurialHelper.IsArtcurialEventPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Artcurial Event Results Crawling New Tool";
            }
        }
        #endregion
    }

}
