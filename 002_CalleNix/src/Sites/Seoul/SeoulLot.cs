/*
 * Holds the full details of one Seoul auction lot, all supplied up front by the internal
 * constructor from values an event page has already parsed. Nothing is fetched here: InternalInit
 * only checks that the lot came through that constructor and records an error otherwise. A lot
 * built with the public constructor keeps null details, and Dimension is worked out from Measure
 * on each read.
 */
using System;
using System.Web;
using System.IO;

using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Seoul
{
	public class SeoulLot : ParserBase, ILotDetails
	{
		/// <summary>
		/// True only after the internal constructor runs; InternalInit reads it to choose between
		/// error and success.
		/// </summary>
		private bool initialized_by_event = false;
		/// <summary>
		/// The event page passed to the internal constructor; it stays null for a lot built with
		/// the public constructor.
		/// </summary>
		private Uri event_page            = null;

		public SeoulLot( )
            : base()
		{
		}

        internal SeoulLot( 
            Uri lot_url
            , string lot_num
            , string image_url
            , string artist
            , string title
            , string medium
            , string measure
            , string created
            , string edition
            , string estimate
            , string realized
            , string currency
            , string exhibited
            , string provenance
            , bool signed
            , Uri event_page
            )
            : base()
        {
            // Flag initialization.
            this.initialized_by_event = true;

            URL = lot_url;
            LotNum = lot_num;
            Image = image_url;

            // A null artist leaves Artist null instead of building an Artists object.
            if ( artist != null )
                Artist = new Artists( artist );

            Name = title;
            Medium = medium;
            Measure = measure;
            Created = created;
            Edition = edition;
            Estimate = estimate;
            Realized = realized;
            Currency = currency;
            ExhibitionHistory = exhibited;
            Provenance = provenance;
            // Signed is bool? here, so a lot from this constructor always holds true or false,
            // never null.
            Signed = signed;

            this.event_page = event_page;
        }

        internal override void InternalInit( SiteCrawlParams crawlParam )
        {
            // if the lot is not initialized by an event, abort. 
            if ( !this.initialized_by_event )
            {
                // No page is parsed for a lot built with the public constructor; it only records
                // this error.
                SetStatus( new ParseExeption(
                    ExeptionLevel.Error,
                    "Lot must be initialized by Event."
                ) );
            }
            else
                SetStatus( ParseStatus.Success );
        }

        #region ILot Members

        public virtual string LotNum { get; set; }
        public virtual Uri URL { get; set; }



        #endregion

        #region ILotDetails Members

        // LotNum & URL are shared between 2 interfaces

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

        /// <summary>
        /// Condition is not collected for Seoul lots and always reads as null.
        /// </summary>
        public string Condition { get { return null; } }

        public string ExhibitionHistory { get; private set; }

        public bool? Signed { get; private set; }

        #endregion

        /// <summary>
        /// Recomputed on every read by passing Measure and the default patterns to
        /// DimensionsHelper, so no value is cached.
        /// </summary>
        public Dimensions Dimension
        {
            get
            {
                return DimensionsHelper.get_Dimensions(
                    this, DimensionsHelper.default_regexs, this.Measure
                );
            }
        }

        /// <summary>
        /// Needs a Details crawl and a URL that SeoulHelper accepts as a lot page.
        /// </summary>
        public override bool CanParseThisURL( SiteCrawlParams crawlParam )
        {
            return crawlParam.Type == CrawlType.Details && SeoulHelper.IsSeoulLotPage( crawlParam );
        }

        public override string  ToolName
        {
            get { return "Seoul Single Lot Crawling Tool"; }
        }
    }
}
