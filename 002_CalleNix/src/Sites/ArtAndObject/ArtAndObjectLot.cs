/*
 * Holds one auction lot. ArtAndObjectEvent fills it through the long constructor; for a single lot
 * URL, its own InternalInit fills it. That standalone path reads the lot id from the URL fragment
 * and loads the whole auction JSON through ArtAndObjectEvent.get_catalog_json_ar. It then picks
 * the entry with that id and fills the same fields through get_Lot_members. On both paths,
 * InternalInit must run for the status to reach Success or Error.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.Collections;
using System.IO;
using CalleNix.Sites.ArtAndObject.DO;

namespace CalleNix.Sites.ArtAndObject
{
    public class ArtAndObjectLot : ParserBase, ILotDetails, ILot
    {
        /// <summary>
        /// Set only by the event constructor; it tells InternalInit that the fields are already
        /// filled and no request is needed.
        /// </summary>
        bool initialized_by_event = false;
        public ArtAndObjectLot()
        {
        }

        /// <summary>
        /// Only the URL is kept; the crawl type is not stored.
        /// </summary>
        internal ArtAndObjectLot(Uri url, CrawlType Type)
        {
            this.URL = url;
        }

        #region initialized_by_event_ctor
        internal ArtAndObjectLot(Uri lot_url, 
                        string lot_no,
                        string artist,
                        string name,
                        string image_url,
                        string measure,
                        string medium,
                        bool? signed,
                        string created,

                        string currency,
                        string estimate,
                        string realized,
                        string provenance,
                        string exhibitionHistory,
                        string edition
                        )
        {
            // Setting the flag makes a later Init skip the network fetch.
            this.initialized_by_event = true;
            this.LotNum = lot_no;
            URL = lot_url;
            this.Artist = new Artists(artist);
            this.Name = name;
            this.Image = image_url;
            this.Measure = measure;
            this.Medium = medium;
            this.Signed = signed;
            this.Created = created;
            this.Currency = currency;
            this.Estimate = estimate;
            this.Realized = realized;
            this.Provenance = provenance;
            this.ExhibitionHistory = exhibitionHistory;
            this.Edition = edition;
        }


        #endregion initialized_by_event_ctor

        #region Crawling_Tool
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The crawl URL replaces the one given at construction, also for lots built by the
            // event.
            URL = crawlParam.Url;
            if (initialized_by_event)
            {
                SetStatus(ParseStatus.Success);
                return;
            }

            # region get_value_from_catalog_json
            // Uri.Fragment includes the leading "#", and the pattern takes the digits after
            // "#large/": "#large/987" gives "987", the form get_Lot_members writes into lot links.
            var lot_id = RegexHelper.GetValue(@"#large/(?<lot_id>\d+)", URL.Fragment, "lot_id");
            if (lot_id == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_id."));
                return;
            }
            LotDO[] json_ar; Uri catalog_url;
            // The fragment is ignored when the catalogue URL is derived, so a lot URL leads to the
            // same auction JSON as its event page.
            if (!ArtAndObjectEvent.get_catalog_json_ar(this, URL, out json_ar, out catalog_url))
                return;
            bool lot_was_found = false;
            foreach (var json_set in json_ar)
            {
                // Ids are compared as strings, so they must match exactly.
                if (json_set.type != "lot" || json_set.id != lot_id) continue;

                string currency = null, estimate = null, realized = null, provenance = null, exhibitionHistory = null;
                Uri lot_url; string lot_no, artist, name, image_url, measure, medium; bool? signed;
                string created, edition;
                ArtAndObjectEvent.get_Lot_members(this, catalog_url, json_set, ref currency, ref estimate, ref realized,
                    ref provenance, ref exhibitionHistory,
                    out lot_url, out lot_no, out artist, out name, out image_url, out measure, out medium, out signed, out created, out edition);

                this.LotNum = lot_no;
                Artist = new Artists(artist);
                this.Name = name;
                this.Image = image_url;
                this.Measure = measure;
                this.Medium = medium;
                this.Signed = signed;
                this.Created = created;
                this.Currency = currency;
                this.Estimate = estimate;
                this.Realized = realized;
                this.Provenance = provenance;
                this.ExhibitionHistory = exhibitionHistory;
                this.Edition = edition;
                // Stops at the first entry with that id.
                lot_was_found = true;
                break;
            }
            // If no entry has the id, no field is set and the status becomes Error.
            if (!lot_was_found)
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Didn't find Lot_id."));
            else SetStatus(ParseStatus.Success);
            # endregion get_value_from_catalog_json
        }


        public virtual string LotNum { get; set; }
        public virtual Uri URL { get; set; }
        public string Estimate { get; private set; }
        public string Description { get; private set; }
        public string FullDescription { get; private set; }
        public string Provenance { get; private set; }
        public Artists Artist { get; private set; }
        public string Name { get; private set; }
        public virtual string Currency { get; private set; }
        public string Measure { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }
        public string CatalogueNotes { get; private set; }
        public string Image { get; private set; }
        public Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Edition { get; private set; }
        public string Medium { get; private set; }
        public string Condition
        {
            get
            {
                // Always null for these lots.
                return null;
            }
        }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        public Dimensions Dimension
        {
            get
            {
                // Parsed again from Measure with the default patterns on every read; nothing is
                // cached.
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
            }
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && ArtAndObjectHelper.IsArtAndObjectLotPage(crawlParam);
        }

        public override string ToolName => "ArtAndObject Single Lot Crawling Tool";
        #endregion Crawling_Tool

        /// <summary>
        /// Static, so shared by every instance.
        /// </summary>
        public static Hashtable _m = new Hashtable();
        public static int total_m = 0;
    }
}
