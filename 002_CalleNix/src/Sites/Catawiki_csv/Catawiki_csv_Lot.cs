/*
 * Holds one CSV row's values as settable properties that Catawiki_csv_Event fills. Its
 * InternalInit only reports Success, and CanParseThisURL returns false, so it accepts no URL of
 * its own. Dimension is derived from Measure.
 */
using System;
using System.Drawing;
using System.IO;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Catawiki_csv
{
	public class Catawiki_csv_Lot : ParserBase, ILotDetails
	{
		public Catawiki_csv_Lot() { }

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			SetStatus(ParseStatus.Success);
		}

		#region ILot implementation
		public virtual string LotNum { get; set; }
		public virtual Uri URL { get; set; }

		public string Estimate { get; set; }

		public string Description { get; set; }

		public string FullDescription { get; set; }

		public string Provenance { get; set; }

		public Artists Artist { get; set; }

		public string Name { get; set; }

		public virtual string Currency { get; set; }

		public string Measure { get; set; }

		public virtual string Realized { get; set; }

		public virtual bool IsWithdrawn { get; set; }

		public string CatalogueNotes { get; set; }

		public string Image { get; set; }

		public Stream ImageStream { get; set; }

		public string Created { get; set; }

		public string Edition { get; set; }

		public string Medium { get; set; }

		public string Condition { get; set; }

		public string ExhibitionHistory { get; set; }

		/// <summary>
		/// Null means neither the Signed column nor the description decided; the event only ever
		/// sets true or false.
		/// </summary>
		public bool? Signed { get; set; }

		public Dimensions Dimension
		{
			get
			{
				// Recomputed on every read, so it follows any later change to Measure.
				return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
			}
		}

		#endregion
		#region IParser implementation

		public override bool CanParseThisURL (SiteCrawlParams crawlParam)
		{
			return false;
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "Catawiki cvs Single Lot Crawling Tool";
			}
		}
		#endregion
	}
}
