/*
 * Fills the romanian_verse column of an existing Jet database table with Old Testament verses
 * scraped from the NTLR version's web pages, fitting the site's verse numbering onto the rows
 * already in the table. The form's Shown event and the Run button both start
 * read_bible_Romanian_NTLR_version on a background thread, which opens the shared connection,
 * reads the book list, loads each chapter page and pulls verse text out with get_verse_text. Each
 * verse is written by db_save_verse, which must update exactly one existing row and bumps counters
 * that the chapter loop reads back. Where page and table disagree, per-chapter counters push
 * surplus verses into the next chapter or pull leading verses back into the previous one, and
 * fixed cases merge, split or renumber particular passages. Any unexpected page shape or failed
 * save throws and stops the run.
 */
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using CalleNix;
using CalleNix.Helpers;
using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Bible_Scraping
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Resolves to a DATA folder two levels above the working directory, so the database must
        /// sit there relative to where the process is started.
        /// </summary>
        protected static string data_dir = Directory.GetCurrentDirectory() + "\\..\\..\\DATA\\";

        /// <summary>
        /// One static connection serves every form instance; db_open_connection must run before any
        /// db_save_verse or db_n_verses_in_chap call.
        /// </summary>
        protected static OleDbConnection db_connection = new OleDbConnection();

        /// <summary>
        /// Counts rows successfully updated since the current chapter started, including rows
        /// written into the previous or next chapter; the end-of-chapter check corrects for those.
        /// </summary>
        private int n_verses_in_the_chap_db = 0;
        private int total_verses_db = 0;
        private int n_verses_in_the_book_db = 0;

        /// <summary>
        /// Keys are "book-chap-verse" strings of rows already written in this run, so a second
        /// write to the same row throws instead of silently overwriting it.
        /// </summary>
        private Hashtable verses_ht = new Hashtable();

        public Form1()
        {
            InitializeComponent();

            // The flag is fixed to true, so the cached request creator is always registered.
            bool cache = true;
            if (cache)
            {
                // Registering both prefixes sends every WebRequest for http and https URLs through
                // CachedWebRequestCreator.CachedHttp, which the cache-age check in the chapter
                // loop depends on.
                WebRequest.RegisterPrefix("http://", CachedWebRequestCreator.CachedHttp);
                WebRequest.RegisterPrefix("https://", CachedWebRequestCreator.CachedHttp);
            }
        }

        protected void db_open_connection(string db_name = "TNC.mdb")
        {
            string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + data_dir + db_name;
            db_connection.ConnectionString = connectionString;
            db_connection.Open();
        }

        protected void db_close_connection()
        {
            db_connection.Close();
        }

        /// <summary>
        /// Wired to both the button's Click and the form's Shown event, so a run starts as soon as
        /// the form appears and every click starts another.
        /// </summary>
        private void Run_Button_Click(object sender, EventArgs e)
        {

            // The scrape runs off the UI thread so the form stays responsive; IsBackground lets
            // the process exit even if the thread is still working.
            Thread my_thread = new Thread(new ThreadStart(read_bible_Romanian_NTLR_version));
            my_thread.IsBackground = true;
            my_thread.Start();
        }

        /// <summary>
        /// Walks books, then chapters, then verses; site verses map to DB rows as described at each
        /// special case, and the chapter counters carry spill-over between consecutive chapters of
        /// one book only, since they are reset per book.
        /// </summary>
        private void read_bible_Romanian_NTLR_version()
        {
            db_open_connection();

            //Romanian NTLR


            string root_url = "https://www.biblegateway.com";
            int total_chap = 0;
            Uri bible_Romanian_NTLR_uri = new Uri(root_url + "/versions/Nou%C4%83-Traducere-%C3%8En-Limba-Rom%C3%A2n%C4%83-NTLR/#booklist");
            var bible_Romanian_NTLR_response = Extentions.GetHttpResponse(Extentions.CreateRequest(bible_Romanian_NTLR_uri));
            string temp_html = bible_Romanian_NTLR_response.Response;

            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(temp_html);

            // Only Old Testament rows are read; exactly 39 are expected, otherwise the page layout
            // is treated as changed.
            HtmlNodeCollection ot_books = htmlDoc.DocumentNode.SelectNodes("//table/tr[contains(@class,'ot-book')]");
            if (ot_books.Count != 39) throw new Exception();
            for (int i = 0; i < ot_books.Count; i++)
            {
                HtmlNode ot_book = ot_books[i];
                HtmlNodeCollection tds = ot_book.SelectNodes("./td");
                if (tds.Count != 2) throw new Exception();
                // The name is decoded twice before matching, and it must equal a case label
                // exactly, including the Romanian diacritics.
                string book_name_txt = tds[0].SelectSingleNode("./text()").InnerText.HtmlDecode().HtmlDecode().Trim();
                int? book_n = null;
                // Maps the site's book name to the book_n used in the table, whose order differs
                // from the site's listing; for example Rut gives 34 and Daniel gives 30, and an
                // unknown name throws.
                switch (book_name_txt)
                {
                    case "Geneza": book_n = 1; break;
                    case "Exodul": book_n = 2; break;
                    case "Leviticul": book_n = 3; break;
                    case "Numeri": book_n = 4; break;
                    case "Deuteronom": book_n = 5; break;
                    case "Iosua": book_n = 6; break;
                    case "Judecători": book_n = 7; break;
                    case "Rut": book_n = 34; break;
                    case "1 Samuel": book_n = 8; break;
                    case "2 Samuel": book_n = 9; break;
                    case "1 Regi": book_n = 10; break;
                    case "2 Regi": book_n = 11; break;
                    case "1 Cronici": book_n = 38; break;
                    case "2 Cronici": book_n = 39; break;
                    case "Ezra": book_n = 31; break;
                    case "Neemia": book_n = 32; break;
                    case "Estera": book_n = 37; break;

                    case "Iov": book_n = 29; break;
                    case "Psalmii": book_n = 27; break;
                    case "Proverbe": book_n = 28; break;
                    case "Eclesiastul": book_n = 36; break;
                    case "Cântarea Cântărilor": book_n = 33; break;

                    case "Isaia": book_n = 12; break;
                    case "Ieremia": book_n = 13; break;
                    case "Plângeri": book_n = 35; break;
                    case "Ezechiel": book_n = 14; break;
                    case "Daniel": book_n = 30; break;
                    case "Osea": book_n = 15; break;
                    case "Ioel": book_n = 16; break;
                    case "Amos": book_n = 17; break;
                    case "Obadia": book_n = 18; break;
                    case "Iona": book_n = 19; break;
                    case "Mica": book_n = 20; break;
                    case "Naum": book_n = 21; break;
                    case "Habacuc": book_n = 22; break;
                    case "Ţefania": book_n = 23; break;
                    case "Hagai": book_n = 24; break;
                    case "Zaharia": book_n = 25; break;
                    case "Maleahi": book_n = 26; break;

                    default:
                        throw new Exception();
                }

                if (string.IsNullOrEmpty(book_name_txt)) throw new Exception();

                // Reset per book, as are the carry-over counters below, because spill-over never
                // crosses a book boundary.
                this.n_verses_in_the_book_db = 0;

                HtmlNodeCollection chapter_links = tds[1].SelectNodes("./a");
                // Starts at 1 and, at chapter end, equals 1 plus the number of verses spilled into
                // the next chapter; the next chapter reads it as its first DB verse number.
                int total_verses_in_the_chap_html = 1;
                int prev_chap_verse_n = 0;
                // Number of leading site verses in this chapter that belong to the end of the
                // previous DB chapter; they are subtracted so numbering here restarts at 1.
                int has_to_subtract_html_adjusted = 0;
                int has_to_subtract_db = 0;

                // Holds Isaiah 63:19 until 64:1 is read, because the two are joined into one DB
                // row.
                string verse_to_join_txt = null;
                int n_verses_to_prev_chap = 0;

                for (int chap = 0; chap < chapter_links.Count; chap++)
                {
                    HtmlNode chapter_link = chapter_links[chap];
                    // Chapter links must be numbered 1, 2, 3… in order, and their title must read
                    // "<book> <n>" after whitespace is collapsed.
                    int chap_n = int.Parse(chapter_link.InnerText);

                    string chapter_link_anchor = Regex.Replace(chapter_link.Attributes["title"].Value, @"\s+", " ");
                    if (chap + 1 != chap_n || chapter_link_anchor != book_name_txt + " " + chap_n) throw new Exception();
                    // The encoded book segment in the URL is replaced with "Zephaniah" before the
                    // request is built.
                    string chapter_link_url = chapter_link.Attributes["href"].Value.HtmlDecode().Replace("%C5%A2efania", "Zephaniah");
                    Uri chapter_uri = new Uri(root_url + chapter_link_url);
                    // Summed across all books and compared with 929 at the end.
                    total_chap++; // This is to make sure, that we eventually counted them all.

                    string current_status_txt = string.Format("Book {0}/{1}: {2}\r\nChapter: {3}/{4}", i + 1, ot_books.Count, book_name_txt, chap_n, chapter_links.Count);
                    // Controls may only be touched on the UI thread, so the status text is set
                    // through Invoke.
                    this.Invoke(new MethodInvoker(() => { info_TextBox.Text = current_status_txt; }));

                    var chapter_response = Extentions.GetHttpResponse(Extentions.CreateRequest(chapter_uri));
                    string chapter_html = chapter_response.Response;

                    DateTime? last_write = CachedHttpWebRequest.cache_file_last_write_time;
                    // Throws unless the cache reports a file time older than 5 minutes (300000
                    // ms), so a chapter that was just downloaded stops the run rather than being
                    // parsed.
                    if (!(last_write.HasValue && last_write < DateTime.Now.Subtract(TimeSpan.FromMilliseconds(300000))))
                        throw new Exception("page should be already in cache.");

                    HtmlDocument htmlDoc2 = new HtmlDocument();
                    htmlDoc2.LoadHtml(chapter_html);

                    // The page script's biblebook value is the prefix used in each verse span's
                    // class, e.g. "text <short>-<chap>-<verse>".
                    string short_book_name = Regex.Match(chapter_html, @"googletag.pubads\(\)\.setTargeting\(""biblebook"", ""(?<s>.+?)""\);").Groups["s"].Value;

                    HtmlNode all_verses_root_el = htmlDoc2.DocumentNode.SelectSingleNode("//div[contains(@class,'version-NTLR')]");

                    // The merge shift applies only inside one chapter, so it is cleared for each
                    // new chapter.
                    has_to_subtract_db = 0;
                    int first_verse_n_db;
                    // Joel's site chapter 3 is written into DB chapter 4 and ignores any carry-in;
                    // every other chapter starts at the DB verse after the verses spilled in by
                    // the previous chapter.
                    if (is_Ioel_exception(book_name_txt, chap_n))
                        first_verse_n_db = 1;
                    else
                        first_verse_n_db = total_verses_in_the_chap_html;

                    this.n_verses_in_the_chap_db = 0;

                    // Counts spills into the next chapter from this chapter onward; its old value
                    // was already consumed into first_verse_n_db.
                    total_verses_in_the_chap_html = 1;
                    // The loop has no bound: it ends only when get_verse_text finds no span for
                    // the next verse number.
                    for (int verse_n = 1; ; verse_n++)
                    {
                        string verse_txt;

                        // In Psalms, a verse-1 span inside an h4 heading is taken as the
                        // superscription; such a heading on any later verse throws.
                        if (book_name_txt == "Psalmii" && (verse_txt = get_verse_text(short_book_name, chap_n, verse_n, all_verses_root_el, true)) != null)
                        {
                            if (verse_n != 1) throw new Exception();

                            // In these psalms the heading becomes DB verse 1 and the body of site
                            // verse 1 becomes DB verse 2, so first_verse_n_db = 2 shifts later
                            // verses up by one (site 2 becomes DB 3).
                            if (new int[] { 3, 4, 5, 6, 7, 8, 9, 12 }.Contains(chap_n))
                            {
                                bool is_ok = db_save_verse(book_n, chap_n, 1, verse_txt);
                                if (!is_ok) throw new Exception();
                                verse_txt = get_verse_text(short_book_name, chap_n, verse_n, all_verses_root_el);
                                is_ok = db_save_verse(book_n, chap_n, 2, verse_txt);
                                if (!is_ok) throw new Exception();

                                first_verse_n_db = 2;
                            }
                            else
                            {
                                // In other psalms the heading is joined with site verse 2 as DB
                                // verse 1 and verse_n advances to 2; with shift 1, site verse 3
                                // then becomes DB verse 2.
                                verse_txt = verse_txt + " " + get_verse_text(short_book_name, chap_n, ++verse_n, all_verses_root_el);
                                bool is_ok = db_save_verse(book_n, chap_n, 1, verse_txt);
                                if (!is_ok) throw new Exception();
                                has_to_subtract_db = 1;
                            }
                        }
                        else if ((verse_txt = get_verse_text(short_book_name, chap_n, verse_n, all_verses_root_el)) != null)
                        {
                            // Site verses 13-16 are joined and saved as DB verse 13. verse_n is
                            // left at 16, so the next read is site verse 17, and with the shift of
                            // 3 later verses land 3 lower.
                            if (book_name_txt == "Exodul" && chap_n == 20 && verse_n == 13) //Ten Commandments
                            {
                                verse_n++;
                                while (verse_n <= 16)
                                {
                                    verse_txt += " " + get_verse_text(short_book_name, chap_n, verse_n, all_verses_root_el);
                                    verse_n++;
                                }
                                verse_n--;
                                has_to_subtract_db = 3;
                            }
                            else if (book_name_txt == "Deuteronom" && chap_n == 5 && verse_n == 17) //Ten Commandments
                            {
                                verse_n++;
                                while (verse_n <= 20)
                                {
                                    verse_txt += " " + get_verse_text(short_book_name, chap_n, verse_n, all_verses_root_el);
                                    verse_n++;
                                }
                                verse_n--;
                                has_to_subtract_db = 3;
                            }
                            else if (book_name_txt == "Iosua" && chap_n == 21 && verse_n == 35)
                            {
                                // Only verse_n advances here, ending at 37: site verse 35's text
                                // is saved as DB 35, site 36 and 37 are never read, and with shift
                                // 2 site verse 38 becomes DB 36.
                                verse_n++;
                                while (verse_n <= 37)
                                {
                                    verse_n++;
                                }
                                verse_n--;
                                has_to_subtract_db = 2;
                            }
                            else if (book_name_txt == "Isaia" && chap_n == 63 && verse_n == 19) //Workaround: They merged two verses.
                            {
                                // Not saved yet; continue moves on and the text waits for Isaiah
                                // 64:1.
                                verse_to_join_txt = verse_txt;
                                continue;
                            }
                            else if (book_name_txt == "Isaia" && chap_n == 64 && verse_n == 1) //Workaround: They merged two verses.
                            {
                                // Written straight to 63:19, bypassing the numbering formula;
                                // clearing the carry count ends any write-back into chapter 63
                                // that the end-of-chapter step set up.
                                bool is_ok = db_save_verse(book_n, 63, 19, verse_to_join_txt + " " + verse_txt);
                                if (!is_ok) throw new Exception();
                                verse_to_join_txt = null;
                                n_verses_to_prev_chap = 0;
                                continue;
                            }

                            bool allow_saving = true;

                            if (allow_saving)
                            {
                                bool is_ok;
                                if (is_Maleahi_exception(book_name_txt, chap_n))
                                {
                                    // Malachi's site chapter 4 continues DB chapter 3 from verse
                                    // 19, e.g. site 4:1 becomes DB 3:19.
                                    is_ok = db_save_verse(book_n, 3, 18 + verse_n, verse_txt);
                                    if (!is_ok) throw new Exception();
                                }
                                else if (is_Ioel_exception(book_name_txt, chap_n))
                                {
                                    // Joel's site chapter 3 is stored as DB chapter 4 with
                                    // unchanged verse numbers.
                                    is_ok = db_save_verse(book_n, 4, verse_n, verse_txt);
                                    if (!is_ok) throw new Exception();
                                }
                                else if (book_name_txt == "1 Regi" && chap_n == 22 && verse_n >= 43)
                                {
                                    // 1 Kings 22: site verse 43 is split so DB gets one extra
                                    // verse, and every later site verse n is saved as DB n + 1.
                                    if (verse_n == 43)
                                    {
                                        // The split point is the word "Totuşi"; if it is absent
                                        // IndexOf returns -1 and Substring throws.
                                        int idx_of_Totusi = verse_txt.IndexOf("Totuşi");
                                        string verse_43_txt = verse_txt.Substring(0, idx_of_Totusi);
                                        string verse_44_txt = verse_txt.Substring(idx_of_Totusi);
                                        is_ok = db_save_verse(book_n, chap_n, verse_n, verse_43_txt);
                                        if (!is_ok) throw new Exception();
                                        is_ok = db_save_verse(book_n, chap_n, verse_n + 1, verse_44_txt);
                                        if (!is_ok) throw new Exception();
                                    }
                                    else
                                    {
                                        // Unlike other branches, a failed save here does not throw
                                        // at once but falls through to the next-chapter spill
                                        // below.
                                        is_ok = db_save_verse(book_n, chap_n, verse_n + 1, verse_txt);
                                    }
                                }
                                else
                                {
                                    // A non-zero carry means the previous DB chapter still has
                                    // unfilled rows that this chapter's first site verses must
                                    // fill.
                                    if (n_verses_to_prev_chap == 0)
                                    {
                                        // DB verse = site verse - carry-over - 1 + first DB verse
                                        // - merged-verse shift. Example: when the previous chapter
                                        // spilled two verses here, first_verse_n_db is 3 and site
                                        // verse 1 becomes DB verse 3. After the Exodus 20 merge
                                        // the shift is 3, so site verse 17 becomes DB verse 14.
                                        is_ok = db_save_verse(book_n, chap_n, verse_n - has_to_subtract_html_adjusted + first_verse_n_db - 1 - has_to_subtract_db, verse_txt);
                                    }
                                    else
                                    {
                                        // Example: DB chapter 5 has 20 rows but the site filled
                                        // 18, so prev_chap_verse_n is 19 and the carry is 2; site
                                        // 6:1 becomes 5:19, 6:2 becomes 5:20, and 6:3 then maps to
                                        // DB 6:1.
                                        is_ok = db_save_verse(book_n, chap_n - 1, prev_chap_verse_n, verse_txt);
                                        if (is_ok)
                                        {
                                            prev_chap_verse_n++;
                                            n_verses_to_prev_chap--;
                                            if (n_verses_to_prev_chap < 0) throw new Exception();
                                        }
                                    }
                                }

                                // No row matched, so the site chapter runs past the DB chapter and
                                // the verse is pushed to the next DB chapter, starting at verse 1.
                                if (!is_ok)
                                {
                                    is_ok = db_save_verse(book_n, chap_n + 1, total_verses_in_the_chap_html, verse_txt);

                                    // A failed spill is tolerated only when book_n is 32 or chap_n
                                    // is 13; in every other case it throws.
                                    if (!is_ok && book_n != 32 && chap_n != 13) throw new Exception("Debug: check if it's for a right reason.");

                                    total_verses_in_the_chap_html++;
                                }
                            }
                        }
                        else
                        {
                            break;//done with the chapter;
                        }
                    }

                    // Row count the DB holds for this chapter, compared below with how many of its
                    // rows this pass accounted for.
                    int total_verses_in_the_chap_db_before = db_n_verses_in_chap(book_n.Value, chap_n);
                    // Saves made, plus rows pre-filled by the previous chapter's spill, minus
                    // spills into the next chapter, minus verses sent back to the previous one.
                    // Example: first_verse_n_db 3, 30 saves, no spill: 30 + 2 = 32.
                    int n_filled_verses_in_the_chap_db = this.n_verses_in_the_chap_db + first_verse_n_db - 1 - total_verses_in_the_chap_html + 1 - has_to_subtract_html_adjusted;

                    // Malachi 4, Joel 3 and Psalms from chapter 3 on are exempt; for other
                    // chapters a shortfall is carried over to the next chapter.
                    if (!is_Maleahi_exception(book_name_txt, chap_n) && !is_Ioel_exception(book_name_txt, chap_n) && (n_filled_verses_in_the_chap_db != total_verses_in_the_chap_db_before && (book_name_txt != "Psalmii" || chap_n < 3)))
                    {
                        // More filled rows than the DB holds means the numbering went wrong, so
                        // the run stops.
                        if (n_filled_verses_in_the_chap_db > total_verses_in_the_chap_db_before) throw new Exception();
                        prev_chap_verse_n = n_filled_verses_in_the_chap_db + 1;
                        has_to_subtract_html_adjusted = total_verses_in_the_chap_db_before - n_filled_verses_in_the_chap_db;//this is for the next chapter... in case the merged verses were the last ones.
                        n_verses_to_prev_chap = has_to_subtract_html_adjusted;
                    }
                    else
                        has_to_subtract_html_adjusted = 0;
                }

                // The last chapter of a book has no next chapter, so any spill there throws,
                // except for book 32.
                if (total_verses_in_the_chap_html != 1 && (!book_n.HasValue || book_n != 32)) throw new Exception();
            }

            // The Old Testament has 929 chapters in total; any other sum means links were missed
            // or added.
            if (total_chap != 929) throw new Exception();

            db_close_connection();

            // total_verses_db counts every row db_save_verse updated.
            MessageBox.Show("Done all Bible. Rotal verses: " + total_verses_db);
        }

        /// <summary>
        /// Gathers the child nodes of every span classed for this verse, outside h3 headings and
        /// outside or inside h4 as is_parent_h4 asks, and joins their text; returns null when no
        /// span matches, which ends the caller's verse loop.
        /// </summary>
        private static string get_verse_text(string short_book_name, int chap_n, int verse_n, HtmlNode all_verses_root_el, bool is_parent_h4 = false)
        {
            string verse_txt = "";

            // An empty string leaves "(ancestor::h4)" as a plain test, so true selects spans
            // inside an h4 and false excludes them.
            string parent_h4_cond = is_parent_h4 ? "" : "not";

            string verse_XPath = string.Format(@".//span[@class='text {0}-{1}-{2}' and not(ancestor::h3) and {3}(ancestor::h4)]/node()", short_book_name, chap_n, verse_n, parent_h4_cond);
            var verse_children_els = all_verses_root_el.SelectNodes(verse_XPath);

            if (verse_children_els == null)
            {
                return null;
            }
            else
            {
                // A match should never be an empty collection; that case throws.
                if (verse_children_els.Count == 0) throw new Exception();

                for (int j = 0; j < verse_children_els.Count; j++)
                {
                    HtmlNode child_el = verse_children_els[j];
                    switch (child_el.Name)
                    {
                        case "span":
                            // A nested span whose text is a whole number is treated as the verse
                            // or chapter number and skipped; other spans contribute text.
                            if (int.TryParse(child_el.InnerText.Trim(), out int verse_n2)) continue;
                            verse_txt += " " + child_el.InnerText.HtmlDecode();
                            break;
                        // sup children add no text.
                        case "sup": continue;

                        case "i":
                        case "#text":
                        case "b":
                            verse_txt += " " + child_el.InnerText.HtmlDecode();
                            break;
                        // Any other child element throws, so new markup stops the run instead of
                        // being lost.
                        default:
                            throw new Exception();
                    }
                }
                // Parts are joined with spaces, then whitespace runs are collapsed, so "a  \n b"
                // becomes "a b".
                verse_txt = Regex.Replace(verse_txt, @"\s+", " ").Trim();

                // Throws when another decode pass would still change the text, meaning it carried
                // encoded entities after the first decode.
                if (verse_txt != Regex.Replace(verse_txt, @"\s+", " ").Trim().HtmlDecode()) throw new Exception();

                return verse_txt;
            }
        }

        private static bool is_Maleahi_exception(string book_name, int chap_n)
        {
            return (book_name == "Maleahi" && chap_n == 4);
        }

        private static bool is_Ioel_exception(string book_name, int chap_n)
        {
            return (book_name == "Ioel" && chap_n == 3);
        }

        /// <summary>
        /// Writes one verse into an existing row and returns false when the number of rows affected
        /// is anything other than one, which callers read as "this row does not exist here".
        /// </summary>
        private bool db_save_verse(int? book_n, int chap_n, int verse_n, string verse_txt)
        {
            OleDbCommand cmd = db_connection.CreateCommand();

            // OleDb binds parameters by position, not name, so the AddWithValue calls must stay in
            // the same order as the placeholders.
            cmd.CommandText = "UPDATE tnc SET romanian_verse = @romanian_verse WHERE book_n = @book_n AND chap_n = @chap_n AND verse_n = @verse_n";
            cmd.Parameters.AddWithValue("@romanian_verse", verse_txt);
            cmd.Parameters.AddWithValue("@book_n", book_n);
            cmd.Parameters.AddWithValue("@chap_n", chap_n);
            cmd.Parameters.AddWithValue("@verse_n", verse_n);

            int rec_n = cmd.ExecuteNonQuery();

            if (rec_n != 1) return false;

            string verse_tn = $"{book_n}-{chap_n}-{verse_n}";
            // The same row written twice in one run throws even though the UPDATE succeeded.
            if (verses_ht.ContainsKey(verse_tn))
            {
                throw new Exception();
            }
            else
                verses_ht.Add(verse_tn, verse_txt);

            // Counters rise only on success; the chapter counter feeds the end-of-chapter fill
            // calculation.
            n_verses_in_the_chap_db++;
            this.n_verses_in_the_book_db++;
            total_verses_db++;

            return true;
        }

        /// <summary>
        /// Counts the table's rows for one chapter; the connection must already be open.
        /// </summary>
        private int db_n_verses_in_chap(int book_n, int chap_n)
        {
            OleDbCommand cmd = db_connection.CreateCommand();

            cmd.CommandText = "SELECT COUNT(*) FROM TNC WHERE book_n = @book_n AND chap_n = @chap_n";
            cmd.Parameters.AddWithValue("@book_n", book_n);
            cmd.Parameters.AddWithValue("@chap_n", chap_n);

            int rec_n = (int)cmd.ExecuteScalar();

            return rec_n;
        }
    }




}
