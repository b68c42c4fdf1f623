/*
 * Picks the parser for a crawl request. A process-wide list of parser prototypes is built lazily,
 * then scanned in order, and the first one whose CanParseThisURL accepts the SiteCrawlParams
 * serves as a template. CreateObject makes a new object of that prototype's type by reflection and
 * returns it, so parse state stays off the shared prototypes. The list must exist before the scan,
 * so CreateObject calls InitList on every request; InitList fills the list once under a lock.
 * GetInfoSourcesIds stands apart and returns a fixed array of ids.
 */
using System;
using System.Linq;
using CalleNix.Interfaces;
using System.Collections.Generic;
using CalleNix.Sites.Poly;
using CalleNix.Sites.Wright;


namespace CalleNix
{
	/// <summary>
	/// Static entry point that owns the parser registry and hands out a parser for a URL; it is
	/// never instantiated.
	/// </summary>
	public static class CalleNixFactory
	{
        /// <summary>
        /// Null until the first CreateObject call, then one shared prototype per registered parser
        /// type. The prototypes only answer CanParseThisURL and supply their runtime type.
        /// </summary>
        private static List<IParser> eventsCrawl = null;
        /// <summary>
        /// Lock object that guards the one-time construction of eventsCrawl.
        /// </summary>
        private static object lockEventsCrawl = new object();

        /// <summary>
        /// Returns a new parser for scp, or null when no registered parser accepts it, so callers
        /// must check for null before using the result.
        /// </summary>
        public static IParser CreateObject(SiteCrawlParams scp)
        {
            // Must run before the scan below, because eventsCrawl is null until the first call.
            InitList();
            // List order decides which parser wins when more than one accepts the same parameters,
            // so moving an entry in InitList can change which parser handles a URL.
            var workingEvent = eventsCrawl.Where(x => x.CanParseThisURL(scp)).FirstOrDefault();
            if (workingEvent != null)
            {
                // The second argument, true, lets Activator use a non-public parameterless
                // constructor, so every registered type needs some parameterless constructor.
                try {
                    // Создаем новый экземпляр класса парсера, чтобы не хранить внутреннее состояние в объекте
                    workingEvent = (IParser)System.Activator.CreateInstance (workingEvent.GetType(),true);
                } catch (Exception e) {
                    // If construction throws, the exception is discarded, and the shared prototype
                    // from the list is returned instead of a new instance.
                    e.ToString ();
                }
            }
            // Null here means no prototype matched; otherwise it is the new instance, or the
            // prototype if reflection failed.
            return workingEvent;
        }

        /// <summary>
        /// Builds the prototype list once, using double-checked locking, so concurrent first calls
        /// do not build it twice.
        /// </summary>
        private static void InitList()
        {
            // Fast path: once the list exists, no lock is taken.
            if (eventsCrawl == null)
            {
                // Serializes the threads that all saw null on the unlocked check.
                lock (lockEventsCrawl)
                {
                    // Re-check inside the lock: a thread that waited here finds the list already
                    // built by the winner and leaves it unchanged.
                    if (eventsCrawl == null)
                    {
                        // Registration order matters for CreateObject's first-match scan. Every
                        // parser type here must also be constructible by Activator with no
                        // arguments.
                        eventsCrawl = new List<IParser>()
                        {
                            new CalleNix.Sites.TestMACrawler.TestMACrawler ()
                            , new CalleNix.Sites.Christies.ChristiesEvent()
                            , new CalleNix.Sites.Christies.ChristiesLot ()
                            , new CalleNix.Sites.Auctionata.ChristiesResultsEvent()
                            , new CalleNix.Sites.Christies.ChristiesResultsLot()
                            , new CalleNix.Sites.Sothebys.SothebysEvent()
                            , new CalleNix.Sites.Sothebys.SothebysLot()
                            , new CalleNix.Sites.Sothebys.SothebysResultsEvent ()
                            , new CalleNix.Sites.Sothebys.SothebysResultsLot()
                            , new CalleNix.Sites.Phillips.PhillipsEvent()
                            , new CalleNix.Sites.Phillips.PhillipsLot()
                            , new CalleNix.Sites.Phillips.PhillipsResultsEvent()
                            , new CalleNix.Sites.Phillips.PhillipsResultsLot()
                            , new CalleNix.Sites.Dorotheum.DorotheumEvent()
                            , new CalleNix.Sites.Dorotheum.DorotheumLot()
                            , new CalleNix.Sites.Dorotheum.DorotheumResultsEvent()
                            , new CalleNix.Sites.Dorotheum.DorotheumResultsLot()
                            , new CalleNix.Sites.Bonhams.BonhamsEvent()
                            , new CalleNix.Sites.Bonhams.BonhamsLot()
                            , new CalleNix.Sites.Bonhams.BonhamsResultsEvent()
                            , new CalleNix.Sites.Bonhams.BonhamsResultsLot()
                            , new CalleNix.Sites.SothebysAustralia.SothebysAustraliaEvent ()
                            , new CalleNix.Sites.SothebysAustralia.SothebysAustraliaLot ()
                            , new CalleNix.Sites.SothebysAustralia.SothebysAustraliaResultsEvent()
                            , new CalleNix.Sites.SothebysAustralia.SothebysAustraliaResultsLot()
                            , new CalleNix.Sites.Koller.KollerEvent ()
                            , new CalleNix.Sites.Koller.KollerLot ()
                            , new CalleNix.Sites.Koller.KollerResultsEvent()
                            , new CalleNix.Sites.Koller.KollerResultsLot()
                            , new CalleNix.Sites.Freemans.FreemansEvent()
                            , new CalleNix.Sites.Freemans.FreemansLot ()
                            , new CalleNix.Sites.Freemans.FreemansResultsEvent()
                            , new CalleNix.Sites.Freemans.FreemansResultsLot()
                            , new CalleNix.Sites.Ragoarts.RagoartsEvent()
                            , new CalleNix.Sites.Ragoarts.RagoartsLot ()
                            , new CalleNix.Sites.Ragoarts.RagoartsResultsEvent()
                            , new CalleNix.Sites.Ragoarts.RagoartsResultsLot()
                            , new CalleNix.Sites.Lesliehindman.LesliehindmanEvent()
                            , new CalleNix.Sites.Lesliehindman.LesliehindmanLot ()
                            , new CalleNix.Sites.Lesliehindman.LesliehindmanResultsEvent()
                            , new CalleNix.Sites.Lesliehindman.LesliehindmanResultsLot()
                            , new CalleNix.Sites.SwannGalleries.SwannGalleriesEvent()
                            , new CalleNix.Sites.SwannGalleries.SwannGalleriesLot ()
                            , new CalleNix.Sites.SwannGalleries.SwannGalleriesResultsEvent()
                            , new CalleNix.Sites.SwannGalleries.SwannGalleriesResultsLot()
                            , new CalleNix.Sites.Huachen.HuachenEvent()
                            , new CalleNix.Sites.Huachen.HuachenLot ()
                            , new CalleNix.Sites.Huachen.HuachenResultsEvent()
                            , new CalleNix.Sites.Huachen.HuachenResultsLot()
                            , new CalleNix.Sites.Poly.PolyEvent()
                            , new CalleNix.Sites.Poly.PolyLot ()
                            , new CalleNix.Sites.Poly.PolyResultsEvent ()
                            , new CalleNix.Sites.Poly.PolyResultsLot()
                            , new CalleNix.Sites.ChinaGuardian.ChinaGuardianEvent()
                            , new CalleNix.Sites.ChinaGuardian.ChinaGuardianLot ()
                            , new CalleNix.Sites.ChinaGuardian.ChinaGuardianResultsEvent()
                            , new CalleNix.Sites.ChinaGuardian.ChinaGuardianResultsLot()
                            , new CalleNix.Sites.KettererKunst.KettererKunstEvent()
                            , new CalleNix.Sites.KettererKunst.KettererKunstLot ()
                            , new CalleNix.Sites.KettererKunst.KettererKunstResultsEvent()
                            , new CalleNix.Sites.KettererKunst.KettererKunstResultsLot()
                            , new CalleNix.Sites.Lempertz.LempertzEvent()
                            , new CalleNix.Sites.Lempertz.LempertzLot ()
                            , new CalleNix.Sites.Lempertz.LempertzResultsEvent()
                            , new CalleNix.Sites.Lempertz.LempertzResultsLot()
                            , new CalleNix.Sites.Heritage.HeritageEvent ()
                            , new CalleNix.Sites.Heritage.HeritageLot()
                            , new CalleNix.Sites.Heritage.HeritageResultsEvent ()
                            , new CalleNix.Sites.Heritage.HeritageResultsLot()
                            , new CalleNix.Sites.Quittenbaum.QuittenbaumEvent()
                            , new CalleNix.Sites.Quittenbaum.QuittenbaumLot ()
                            , new CalleNix.Sites.Quittenbaum.QuittenbaumResultsEvent()
                            , new CalleNix.Sites.Quittenbaum.QuittenbaumResultsLot()
                            , new CalleNix.Sites.TheodoreBruce.TheodoreBruceEvent()
                            , new CalleNix.Sites.TheodoreBruce.TheodoreBruceLot ()
                            , new CalleNix.Sites.TheodoreBruce.TheodoreBruceResultsEvent()
                            , new CalleNix.Sites.TheodoreBruce.TheodoreBruceResultsLot()
                            , new CalleNix.Sites.LeonardJoel.LeonardJoelEvent()
                            , new CalleNix.Sites.LeonardJoel.LeonardJoelLot ()
                            , new CalleNix.Sites.LeonardJoel.LeonardJoelResultsEvent()
                            , new CalleNix.Sites.LeonardJoel.LeonardJoelResultsLot()
                            , new CalleNix.Sites.Wright.WrightEvent()
                            , new CalleNix.Sites.Wright.WrightLot ()
                            , new CalleNix.Sites.Wright.WrightResultsEvent()
                            , new CalleNix.Sites.Wright.WrightResultsLot()
                            , new CalleNix.Sites.DeutscherAndHackett.DeutscherAndHackettEvent()
                            , new CalleNix.Sites.DeutscherAndHackett.DeutscherAndHackettLot ()
                            , new CalleNix.Sites.DeutscherAndHackett.DeutscherAndHackettResultsEvent()
                            , new CalleNix.Sites.DeutscherAndHackett.DeutscherAndHackettResultsLot()
                            , new CalleNix.Sites.Menzies.MenziesEvent()
                            , new CalleNix.Sites.Menzies.MenziesLot ()
                            , new CalleNix.Sites.Menzies.MenziesResultsEvent()
                            , new CalleNix.Sites.Menzies.MenziesResultsLot()
                            , new CalleNix.Sites.DeVuyst.DeVuystEvent()
                            , new CalleNix.Sites.DeVuyst.DeVuystLot ()
                            , new CalleNix.Sites.DeVuyst.DeVuystResultsEvent ()
                            , new CalleNix.Sites.DeVuyst.DeVuystResultsLot()
                            , new CalleNix.Sites.ArtAndObject.ArtAndObjectEvent()
                            , new CalleNix.Sites.ArtAndObject.ArtAndObjectLot ()
                            , new CalleNix.Sites.ArtAndObject.ArtAndObjectResultsEvent()
                            , new CalleNix.Sites.ArtAndObject.ArtAndObjectResultsLot()
                            , new CalleNix.Sites.Skinner.SkinnerEvent()
                            , new CalleNix.Sites.Skinner.SkinnerLot ()
                            , new CalleNix.Sites.Skinner.SkinnerResultsEvent()
                            , new CalleNix.Sites.Skinner.SkinnerResultsLot()
                            , new CalleNix.Sites.Artcurial.ArtcurialEvent()
                            , new CalleNix.Sites.Artcurial.ArtcurialLot ()
                            , new CalleNix.Sites.Artcurial.ArtcurialResultsEvent ()
                            , new CalleNix.Sites.Artcurial.ArtcurialResultsLot ()
                            , new CalleNix.Sites.Forever.ForeverEvent()
                            , new CalleNix.Sites.Forever.ForeverLot ()
                            , new CalleNix.Sites.Forever.ForeverResultsEvent ()
                            , new CalleNix.Sites.Forever.ForeverResultsLot()
                            , new CalleNix.Sites.Dreweatts.DreweattsEvent()
                            , new CalleNix.Sites.Dreweatts.DreweattsLot()
                            , new CalleNix.Sites.Dreweatts.DreweattsResultsEvent()
                            , new CalleNix.Sites.Dreweatts.DreweattsResultsLot()
                            , new CalleNix.Sites.Auctionata.AuctionataEvent()
                            , new CalleNix.Sites.Auctionata.AuctionataLot()
                            , new CalleNix.Sites.Auctionata.AuctionataResultsEvent()
                            , new CalleNix.Sites.Auctionata.AuctionataResultsLot()
                            , new CalleNix.Sites.Seoul.SeoulEvent()
                            , new CalleNix.Sites.Seoul.SeoulLot ()
                            , new CalleNix.Sites.Seoul.SeoulResultsEvent()
                            , new CalleNix.Sites.Seoul.SeoulResultsLot()
                            , new CalleNix.Sites.Doyle.DoyleEvent()
                            , new CalleNix.Sites.Doyle.DoyleLot()
                            , new CalleNix.Sites.Doyle.DoyleResultsEvent()
                            , new CalleNix.Sites.Doyle.DoyleResultsLot()
                            , new CalleNix.Sites.Catawiki.CatawikiEvent()
                            , new CalleNix.Sites.Catawiki.CatawikiLot()
                            , new CalleNix.Sites.Catawiki.CatawikiResultsEvent()
                            , new CalleNix.Sites.Catawiki.CatawikiResultsLot()
                            , new CalleNix.Sites.Catawiki_csv.Catawiki_csv_Event()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same six ids on every call; they do not depend on the registered parsers.
        /// </summary>
        public static int[] GetInfoSourcesIds()
        {
            // A new array is allocated on each call, so a caller that edits its copy does not
            // affect later callers.
            return new int[]{1371, 1361, 1479, 1494, 1374, 3226};
        }
    }
}
