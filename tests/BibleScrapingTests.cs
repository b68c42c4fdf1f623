using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the built BibleScraping program as the README says, from a copy of its output folder
    /// in a temp folder that holds its DATA and cache folders too, on made-up pages.
    /// </summary>
    public class BibleScrapingTests : IDisposable
    {
        // The site's book list: name, the database's book_n as Form1 maps it, chapters (929 in all).
        static readonly (string name, int book_n, int chapters)[] Books =
            ("Geneza 1 50,Exodul 2 40,Leviticul 3 27,Numeri 4 36,Deuteronom 5 34,Iosua 6 24,Judecători 7 21,Rut 34 4,"
            + "1 Samuel 8 31,2 Samuel 9 24,1 Regi 10 22,2 Regi 11 25,1 Cronici 38 29,2 Cronici 39 36,Ezra 31 10,Neemia 32 13,"
            + "Estera 37 10,Iov 29 42,Psalmii 27 150,Proverbe 28 31,Eclesiastul 36 12,Cântarea Cântărilor 33 8,Isaia 12 66,"
            + "Ieremia 13 52,Plângeri 35 5,Ezechiel 14 48,Daniel 30 12,Osea 15 14,Ioel 16 3,Amos 17 9,Obadia 18 1,Iona 19 4,"
            + "Mica 20 7,Naum 21 3,Habacuc 22 3,Ţefania 23 3,Hagai 24 2,Zaharia 25 14,Maleahi 26 4")
            .Split(',').Select(b => b.Split(' '))
            .Select(w => (string.Join(" ", w.Take(w.Length - 2)), int.Parse(w[w.Length - 2]), int.Parse(w[w.Length - 1]))).ToArray();

        readonly string dir = Path.Combine(Path.GetTempPath(), "bible-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(dir, true);

        // Chapters with more than two verses on the site, to reach Form1's remappings.
        static readonly Dictionary<string, int> LongChapters = new Dictionary<string, int>
            { ["Isaia 63"] = 19, ["Exodul 20"] = 20, ["Deuteronom 5"] = 24, ["Iosua 21"] = 40 };

        // Where Form1 puts a site verse: Ioel 3 as chapter 4, Maleahi 4 from 3:19 on, Isaia 64:1
        // joined to 63:19, Exodul 20:13-16 and Deuteronom 5:17-20 joined, Iosua 21:36-37 left out
        // (verse 0).
        static (int, int) DbVerse(string book, int chap, int verse) =>
            book == "Ioel" && chap == 3 ? (4, verse)
            : book == "Maleahi" && chap == 4 ? (3, 18 + verse)
            : book == "Isaia" && chap == 64 ? (verse == 1 ? (63, 19) : (64, verse - 1))
            : book == "Exodul" && chap == 20 && verse > 13 ? (20, Math.Max(13, verse - 3))
            : book == "Deuteronom" && chap == 5 && verse > 17 ? (5, Math.Max(17, verse - 3))
            : book == "Iosua" && chap == 21 && verse > 35 ? (21, verse < 38 ? 0 : verse - 2)
            : (chap, verse);

        /// <summary>
        /// Lays out the program, a TNC.mdb with a row for each verse, every chapter page (two verses,
        /// or as LongChapters gives) and a book list of the first n_books books; gives each row's text.
        /// </summary>
        Dictionary<string, string> Setup(int n_books)
        {
            string base_dir = AppDomain.CurrentDomain.BaseDirectory;
            string src = Path.Combine(base_dir, "../../../../001_BibleScraping");
            string bin = Directory.CreateDirectory(Path.Combine(dir, "bin", "Debug")).FullName;
            foreach (string f in Directory.GetFiles(Path.Combine(src, "bin", new DirectoryInfo(base_dir).Parent.Name)))
                File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));

            var expected = new Dictionary<string, string>();
            var list = new StringBuilder("<meta charset=\"utf-8\"><table>");
            for (int b = 0; b < Books.Length; b++)
            {
                var (name, book_n, chapters) = Books[b];
                var links = new StringBuilder();
                for (int c = 1; c <= chapters; c++)
                {
                    links.Append($"<a title=\"{name} {c}\" href=\"/B{b}/{c}\">{c}</a>");
                    var page = new StringBuilder($"<meta charset=\"utf-8\"><script>googletag.pubads().setTargeting(\"biblebook\", \"B{b}\");</script><div class=\"version-NTLR\">");
                    for (int v = 1; v <= (LongChapters.TryGetValue($"{name} {c}", out int n) ? n : 2); v++)
                    {
                        string text = $"{name} {c}:{v}";
                        page.Append($"<span class=\"text B{b}-{c}-{v}\">{text}</span>");
                        var (dc, dv) = DbVerse(name, c, v);
                        if (dv == 0) continue;
                        string key = $"{book_n}-{dc}-{dv}";
                        expected[key] = expected.TryGetValue(key, out string first) ? first + " " + text : text;
                    }
                    Put($"/B{b}/{c}", page.Append("</div>").ToString());
                }
                if (b < n_books) list.Append($"<tr class=\"ot-book\"><td>{name}</td><td>{links}</td></tr>");
            }
            Put("/versions/Nou%C4%83-Traducere-%C3%8En-Limba-Rom%C3%A2n%C4%83-NTLR/", list.Append("</table>").ToString());

            Directory.CreateDirectory(Path.Combine(dir, "DATA"));
            using (var db = Open())
            using (var tx = db.BeginTransaction())
            {
                new SqliteCommand(File.ReadAllText(Path.Combine(src, "DATA", "tnc.sql")), db).ExecuteNonQuery();
                var insert = new SqliteCommand("INSERT INTO tnc (book_n, chap_n, verse_n) VALUES (@b, @c, @v)", db);
                foreach (int[] k in expected.Keys.Select(key => key.Split('-').Select(int.Parse).ToArray()))
                {
                    insert.Parameters.Clear();
                    insert.Parameters.AddWithValue("@b", k[0]);
                    insert.Parameters.AddWithValue("@c", k[1]);
                    insert.Parameters.AddWithValue("@v", k[2]);
                    insert.ExecuteNonQuery();
                }
                tx.Commit();
            }
            return expected;
        }

        /// <summary>
        /// Writes a page into the program's cache, under the name the cache computes, five minutes
        /// and more old.
        /// </summary>
        void Put(string path, string html)
        {
            string file = Path.Combine(dir, "cache", "www.biblegateway.com", Path.GetFileName(Cache.FileFor("https://www.biblegateway.com" + path)));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, html, new UTF8Encoding(false));
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(-10));
        }

        SqliteConnection Open()
        {
            var db = new SqliteConnection("Data Source=" + Path.Combine(dir, "DATA", "TNC.mdb"));
            db.Open();
            return db;
        }

        Dictionary<string, string> Verses()
        {
            var verses = new Dictionary<string, string>();
            using (var db = Open())
            using (var r = new SqliteCommand("SELECT book_n, chap_n, verse_n, romanian_verse FROM tnc", db).ExecuteReader())
                while (r.Read())
                    verses[$"{r.GetInt64(0)}-{r.GetInt64(1)}-{r.GetInt64(2)}"] = r.IsDBNull(3) ? null : r.GetString(3);
            return verses;
        }

        /// <summary>
        /// The README's start command; setsid gives it a process group of its own to end.
        /// </summary>
        Process Start()
        {
            var psi = new ProcessStartInfo("setsid", "xvfb-run -a mono BibleScraping.exe")
            {
                WorkingDirectory = Path.Combine(dir, "bin", "Debug"),
                UseShellExecute = false,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        static void Stop(Process p)
        {
            if (!p.HasExited) Process.Start("kill", "-TERM -- -" + p.Id).WaitForExit();
            p.WaitForExit();
        }

        [Fact]
        public void The_scrape_writes_every_verse_with_the_remappings_and_ends_on_its_message()
        {
            var expected = Setup(Books.Length);
            var p = Start();
            try
            {
                // The run ends on a message box that waits for a click: the process stays.
                for (var until = DateTime.Now.AddMinutes(8); !p.HasExited && DateTime.Now < until && Verses().ContainsValue(null);)
                    Thread.Sleep(2000);
                Thread.Sleep(3000);
                Assert.False(p.HasExited, "the run stopped");
            }
            finally { Stop(p); }
            Assert.Equal(expected, Verses());
            Assert.Equal("Ioel 3:1", expected["16-4-1"]);
            Assert.Equal("Maleahi 4:1", expected["26-3-19"]);
            Assert.Equal("Isaia 63:19 Isaia 64:1", expected["12-63-19"]);
            Assert.Equal("Isaia 64:2", expected["12-64-1"]);
            Assert.Equal("Exodul 20:13 Exodul 20:14 Exodul 20:15 Exodul 20:16", expected["2-20-13"]);
            Assert.Equal("Exodul 20:17", expected["2-20-14"]);
            Assert.Equal("Deuteronom 5:21", expected["5-5-18"]);
            Assert.Equal("Iosua 21:38", expected["6-21-36"]);
        }

        [Fact]
        public void A_book_list_without_39_books_stops_the_run_before_any_verse_is_written()
        {
            Setup(38);
            var p = Start();
            try { Assert.True(p.WaitForExit(120000), "the run went on"); }
            finally { Stop(p); }
            Assert.All(Verses().Values, Assert.Null);
        }
    }
}
