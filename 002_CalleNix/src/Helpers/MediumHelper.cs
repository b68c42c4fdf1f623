/*
 * Pulls an artwork's medium, measurements and "signed" flag out of description lines by matching
 * regex vocabularies. The medium word arrays are joined into alternation patterns when the class
 * is first used. Those strings are built from arrays declared above them, so static initialization
 * order matters. is_medium_line gives a three-way verdict and retries French, Italian, German and
 * Spanish translations when the English check fails. get_medium_from_description collects the
 * first run of medium lines and de-duplicates them, then falls back to a looser vocabulary. A
 * shared exclusion filter rejects lines about titles, signatures, editions and similar unless they
 * mention "size".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;

namespace CalleNix.Helpers
{
	public class MediumHelper
	{
		/// <summary>
		/// Drops only exactly empty strings (whitespace-only entries survive) and lowercases the
		/// rest.
		/// </summary>
		private static string[] get_desc_lines_array_to_lower(string[] _desc_lines)
		{
			return _desc_lines.Where(s => s != "").Select(s => s.ToLower()).ToArray();
		}

		/// <summary>
		/// Weak vocabulary whose entries are regex fragments. A hit here makes
		/// is_medium_line_regular return null ("maybe") rather than true, and it also drives the
		/// raw-line fallback in get_medium_from_description.
		/// </summary>
		private static readonly String[] medium_last_case_single_word = { "painting", "poster","fluorescent light", "(light|laser) projector",  "projector lamp", "bas-relief panel", "collograph",
													  "black and white (\\w+\\s+)?print", "(digital\\s)?duraflex print", "oil painting", "gold","marble", "woods?", "glass", 
													  "pewter", "copper", "paint", "bronze", "pigmented","paper pulp", "mounted", "ebony","porcelain", "dish", "bottle", "paper stack", 
													  "lenticular", "computer animation","covered box", "celadon", "(laminated|polychromed) paper", "colour(ed)? screen print", "plates?", "sponge",
													  "photographic reproduction", "(cut|cast) paper relief", "chromogenic (\\w+\\s+)?print", "waxed paper negative", "sepia", "monochrome", 
													  "dye[^\\w]+transfer prints?",
													  "printing-out paper print",
													  "ektacolor prints?",
													  "teakwood",
													  "brush and brown wash",
													  "handcoloured photographic print",
													  "photographic print on fibre base",
													  "inkjet prints",
														"wool rug",
													"laminated photoprint",
													"(polaroid|fujicolor|color carbro|palladium) print",
													  "mixograph in colors",
													  "silver\\s?point",
													  "digital print",
														"linoblock"};
		/// <summary>
		/// Each term must sit between a non-word character or the string edge on both sides, with
		/// an optional plural "s". "gold leaf" matches, but "golden" does not, because "e" follows
		/// "gold".
		/// </summary>
		private static string medium_last_case_single_re = "(^|\\W)(" + medium_last_case_single_word.JoinArray("|") + ")s?(\\W|$)";


		/// <summary>
		/// Terms that count as a medium when they stand alone.
		/// </summary>
		private static readonly String[] medium_single_word = { "woodcuts?","(albumen|arrowroot) prints?","monoprints?", "etching", "engravings?", "drypoint", "black chalk", "red chalk","etchings?",
													  "chromogenic prints?","c-print", "lithographs?", "silkscreens?", "patina", "plastic", "collage", "linocut", "ceramic",
													  "(acrylic|epoxy) resin", "brass", "nickel", "collotype", "serigraph", "alabaster", "tapestry", "crayon", "cyanotype", "photograph", "sandstone", "monotype", 
													  "woodblock", "steel", "ivory", "silicone", "applied blanket", "cast iron", "aluminium", 
													  "synthetic polymer", "synthetic resin", "polished silver", "silver wire", "iron", "cotton", "polyester", "nylon", "vinyl", "leather", "magnet", "aluminum", "plaster", 
													  "terracotta", "(rice|photographic|rag|acid-free|handmade|buff) paper", "ricepaper", "bodycolou?r", 
													  "cartone",
													  "embroidery","glazed?","painted in color","earthenware","dye[\\-\\s]+destruction print","oakwood",
													  "heliogravures",
													  "hand painted",
													  "spray enamel",
													  "metallic paint",
													  "concrete",
													  "(hopton\\s?wood|Tulpetlac) stone",
													  "Ilfochrome",
													  "cibachrome print",
													  "coupler print",
													  "lightjet print",
													  "woven silk",
													  "handwoven wool",
													  "casting wax",
													  "gerbera",
													  "oilstick",
													  "terracota",
													  "fibreglass",
													  "perspex",
													  "photomontage",
													  "daguerreotype",
													  "bismuth",
													  "cast resin",
													  "chromogenic colour-print",
													  "appliquéd blanket",
													  "artificial resin",
													  "embossing",
													  "lithographic",
													  "carved Welsh slate",
													  "Aquarell",
													  "tape",
													  "(mural|dye-bleach) print",
													  "collagraph",
													  "giclee print",
													  "burnt cardboard",
													  "neon",
													  "ciré",
													  "candles",
													  "zinc",
													  "fiberglass",
													  "Photogravures?",
													};

		/// <summary>
		/// Terms accepted both alone and as the left side of an "X on Y" phrase.
		/// </summary>
		private static readonly String[] medium_before_on_or_single = { "oil",  "watercolour", "lithograph", "color lithograph", "etching", "watercolor", 
																		"gouache", "pastel", "pencil", "screenprint", "color screenprint", "mixed media","silver ([\\w]+\\s+)?(print(ing)?|photogram|diptych)",
																		"ink", "pen", "graphite", "acrylic", "metal","felt[\\s\\-]*tip","tempera","beech", "aquatint", "stencil", "pochoir", "charcoal","sheetrock",
																		"laserchrome","pigments?","chalks?","lead","screenprints?",};
		/// <summary>
		/// Terms accepted only as the left side of an "X on Y" phrase.
		/// </summary>
		private static readonly String[] medium_before_on =					 { "colors?", "colours?", "drawing", "crayon", "charcol", "chalk", "ripolin","enamel", "linocuts", "oil\\s*stick", "dammar", "embossment", "marker", "pigment",
																		"cement", "white glue", "sanguine", "pyroxilin", "latex","flashe","Indian textile dyes","glue and pins","encaustic","embossing","polymorph",
																		 "coal(\\s+dust)?",
																			"lacquer",
																			"casein",
																			"goauche",
																			"paint",
																			"paper",
																			"construction",
																			"silver",
																			"carved",
																			"spraypaint"};
		/// <summary>
		/// Supports accepted alone or after "on". The next array holds supports accepted only after
		/// "on"; some entries allow up to two leading words, so "heavy wove paper" fits.
		/// </summary>
		private static readonly String[] medium_after_on_or_single = {"wood relief", "plywood", "linen", "linoleum"};
		private static readonly String[] medium_after_on = { 
														 "canvas", "panel", "(\\w+\\s+){0,2}board", "(\\w+\\s+){0,2}paper", "masonite", "card(board)?" , "canvasboard","canvas board","textile","laminate","hardboard",
														 "fiberglass","burlap", "masonite", "photocopy","wooden base","gesso",
														 "pedestal", "oak veneer", "tile", "wood", "(cream )?wove paper","artist('s)? frames?","(dyed\\s)?silk","masonite","copper","stone","paper","calque","newspaper"
													   };


		private static string medium_single_re = medium_single_word.JoinArray("|") + "|" + medium_before_on_or_single.JoinArray("|") + "|" + medium_after_on_or_single.JoinArray("|");

		private static string medium_before_on_re = medium_before_on_or_single.JoinArray("|") + "|" + medium_before_on.JoinArray("|");
		public static string medium_after_on_re = medium_after_on_or_single.JoinArray("|") + "|" + medium_after_on.JoinArray("|");

		/// <summary>
		/// Loose phrase: a left-side term, up to three extra words, optional "laid", then "on", up
		/// to three more words and a support. "oil and acrylic on canvas" matches, with " and" and
		/// " acrylic" as the extra words. It is not anchored, so it also matches inside longer
		/// text.
		/// </summary>
		private static string medium_on_phrase_match_re = "(" + medium_before_on_re + ")s?([\\s-]+\\w+){0,3}\\s+(laid\\s+)?on\\s+(\\w+[\\s-]+){0,3}(" + medium_after_on_re + ")";
		private static string medium_single_word_match_re = "(^|\\W)(" + medium_single_re + ")s?(\\W|$)";
		/// <summary>
		/// Strict form that allows nothing between the term, "on" and the support, so "oil on
		/// canvas" matches but "oil and acrylic on canvas" needs the loose phrase.
		/// </summary>
		private static string exactMedium_re = "(^|\\W)(" + medium_before_on_re + ")\\s+on\\s+(" + medium_after_on_re + ")(\\W|$)";

		/// <summary>
		/// Returns the medium text as a comma-joined string, or an empty string when nothing
		/// matches.
		/// </summary>
		public static string get_medium_from_description(string[] _desc_lines, bool only_first_matched_line = false, string title = null)
		{
			bool is_title_empty = string.IsNullOrEmpty(title);
			List<string> res = new List<string>();

			for (int i = 0; i < _desc_lines.Length; i++)
			{
				// Decoding entities first lets "&amp;" and similar compare as plain text.
				string line = _desc_lines[i].HtmlDecode().Trim();
				if (!is_title_empty)
				{
					if (line.is_contained(title))
					{
						// string.Replace is case-sensitive, so the title is removed only where the
						// line holds its lowercase form. Mediums are then looked for in the
						// remainder first, and in the whole line when the remainder has none.
						var str = line.Replace(title.ToLower(), "");
						var mediums = get_mediums_inside_string(str);
						if (mediums.Count == 0)
						{
							mediums = get_mediums_inside_string(line);
						}
						string medium_sentence = String.Join(", ", mediums.ToArray()).Trim();
						if (!string.IsNullOrEmpty(medium_sentence))
						{
							res.Add(medium_sentence);
							if (only_first_matched_line)
								break;
						}
						// A line containing the title never goes on to the normal medium check,
						// whether or not a medium was found in it.
						continue;
					}
				}
				// After a first match, a line holding "on <support>" is accepted as a
				// continuation, so "oil" followed by "on canvas" keeps both lines.
				if (is_medium_line(line) || res.Count > 0 && RegexHelper.IsMatch(line, "on\\s+(" + medium_after_on_re + ")"))
				{
					// Leading counters or item letters are stripped before the line is stored.
					string medium_line = trimm_number_and_single_letter_at_beginning_of_line(line);
					res.Add(medium_line);
					if (!only_first_matched_line)
						continue;
					
				}
				// Reached on the first non-medium line after a match, or straight after a match
				// when only_first_matched_line is set. Only the first contiguous run is kept.
				if (res.Count > 0)
					break;
			}

			// Entries contained in other entries are dropped. The rest are joined with ", ", and
			// any ", &" becomes " And ".
			remove_duplicate_lines(ref res);
			var ret = res.ToArray().JoinArray(", ");
			ret = RegexHelper.Replace(@"\s*,\s*&\s*", ret, " And ");
			if (!string.IsNullOrEmpty(ret))
				return ret;
			ret = ret.Trim(';', ' ');
			// Fallback when nothing was collected: the first raw line, trimmed of ';' and spaces,
			// that hits the weak vocabulary (directly or via French or Italian) is returned
			// unchanged.
			for (int i = 0; i < _desc_lines.Length; i++)
			{
				var desc_line = _desc_lines[i].Trim(';', ' ');
				var is_medium = get_medium_line_last_case(desc_line);
				if (is_medium)
				{
					return desc_line;
				}
			}
			return ret;
		}

		private static string trimm_number_and_single_letter_at_beginning_of_line(string line)
		{
			// Strips a leading run of digits, number words, lone letters b–z (not "a") or the word
			// "each". "3b oil on canvas" becomes "oil on canvas". Whitespace is not part of the
			// run, so "2 b oil" only loses the "2".
			string ignore_number_and_single_letter_at_beginning_of_line_re = "^((\\d|\\" + NumberUtils.numberInWordsRe + "|((?<!" + "[a-zA-Z]" + ")" + "[b-zB-Z]" + "(?!" + "[a-zA-Z]" + ")))+|each)";
			var filtered_line = RegexHelper.Replace(ignore_number_and_single_letter_at_beginning_of_line_re, line, "").Trim();
			return filtered_line;

		}

		private  static List<string> get_mediums_inside_string(string str)
		{
			List<string> list = new List<string>();
			// Case-sensitive match. The outer group spans the whole match, so each captured item
			// includes its surrounding delimiters (" bronze,"). Only the final joined sentence
			// gets trimmed.
			MatchCollection matches = Regex.Matches(str, "(" + medium_single_word_match_re + ")");
			if (matches.Count > 0)
			{
				for (int i = 0; i < matches.Count; i++)
				{
					list.Add(matches[i].Groups[1].Value);
				}
			}
			return list;
		}


		/// <summary>
		/// Case-insensitive containment test. If a later entry contains entry i, entry i is removed
		/// and i stays put, so the shifted entry is checked next. If entry i contains a later
		/// entry, that one is removed and j stays put. For ["oil", "Oil on canvas", "canvas"] the
		/// result is ["Oil on canvas"]. With two identical entries, the later one is kept.
		/// </summary>
		public static void remove_duplicate_lines(ref List<string> res)
		{
			for (int i = 0, hits1 = 0; i < res.Count; i += hits1)
			{
				hits1 = 1;
				for (int j = i + 1, hits2 = 0; j < res.Count; j += hits2)
				{
					hits2 = 1;
					if (res[j].ToLower().Contains(res[i].ToLower()))
					{
						res.RemoveAt(i);
						hits1 = 0;
						break;
					}
					if (res[i].ToLower().Contains(res[j].ToLower()))
					{
						res.RemoveAt(j);
						hits2 = 0;
					}
				}
			}
		}

		/// <summary>
		/// Returns true for a strong match, null when only the weak vocabulary hits, and false
		/// otherwise. Whitespace runs are collapsed and trailing periods dropped first. A classic
		/// medium returns true before the exclusion filter runs.
		/// </summary>
		private static bool? is_medium_line_regular(string medium_txt, bool _do_exclude_other_line)
		{
			medium_txt = Regex.Replace(medium_txt, "\\s+", " ").TrimEnd('.');
			if (MediumType.is_classic_medium(medium_txt))
				return true;

			if (_do_exclude_other_line)
				if (do_exclude_other_line(medium_txt))
					return false;
			
			bool ret_match = Regex.IsMatch(medium_txt, exactMedium_re, RegexOptions.IgnoreCase);
			bool ret_on_phrase_match = Regex.IsMatch(medium_txt, medium_on_phrase_match_re, RegexOptions.IgnoreCase);
			bool ret_single_word_match = Regex.IsMatch(medium_txt, medium_single_word_match_re, RegexOptions.IgnoreCase);

			if (ret_match || ret_on_phrase_match || ret_single_word_match)
				return true;
			bool ret_case_single_word = Regex.IsMatch(medium_txt, medium_last_case_single_re, RegexOptions.IgnoreCase);
			if (ret_case_single_word)
			{
				return null;
			}
			return false;
		}

		/// <summary>
		/// Unlike _is_medium_line, this tries only French and Italian translations and applies no
		/// exclusion filter.
		/// </summary>
		private static bool get_medium_line_last_case(string line)
		{
			var re = "(?<mlcs>" + medium_last_case_single_re + ")";
			Match match = Regex.Match(line, re, RegexOptions.IgnoreCase);
			if (match.Success) return true;

			var line_trans = translate_from_other_lang_to_english(line, MediumTranslator.french_trans_ht);
			match = Regex.Match(line_trans, re, RegexOptions.IgnoreCase);
			if (match.Success) return true;

			line_trans = translate_from_other_lang_to_english(line, MediumTranslator.italian_trans_ht);
			match = Regex.Match(line_trans, re, RegexOptions.IgnoreCase);
			if (match.Success) return true;
			return false;
		}

		/// <summary>
		/// With only_good_match a weak (null) verdict counts as no; otherwise only an explicit
		/// false does.
		/// </summary>
		public static bool is_medium_line(string line, bool _do_exclude_other_line = true, bool only_good_match = false, bool check_also_translations = true)
		{
			bool? is_medium = _is_medium_line(line, _do_exclude_other_line, check_also_translations);
			return only_good_match ? is_medium == true : is_medium != false;
		}

		/// <summary>
		/// Translations are tried only while the verdict is false, so a null from any language
		/// stops the chain. Each translation starts from the original line, not from a previous
		/// translation.
		/// </summary>
		public static bool? _is_medium_line(string line, bool _do_exclude_other_line, bool check_also_translations = true)
		{
			var is_medium = is_medium_line_regular(line, _do_exclude_other_line);
			if (is_medium == false && check_also_translations)
			{
				string line_trans = translate_from_other_lang_to_english(line, MediumTranslator.french_trans_ht);
				is_medium = is_medium_line_regular(line_trans, _do_exclude_other_line);
				if (is_medium == false)
				{
					line_trans = translate_from_other_lang_to_english(line, MediumTranslator.italian_trans_ht);
					is_medium = is_medium_line_regular(line_trans, _do_exclude_other_line);
					if (is_medium == false)
					{
						line_trans = translate_from_other_lang_to_english(line, MediumTranslator.german_trans_ht);
						is_medium = is_medium_line_regular(line_trans, _do_exclude_other_line);
						if (is_medium == false)
						{
							line_trans = translate_from_other_lang_to_english(line, MediumTranslator.spanish_trans_ht);
							is_medium = is_medium_line_regular(line_trans, _do_exclude_other_line);
						}
					}
				}
			}
			return is_medium;
		}

		/// <summary>
		/// Words are split on runs of whitespace, commas and periods. The separators array is
		/// indexed as one entry before the first word and one after each word. Dictionary keys are
		/// regex patterns anchored to a whole window of words.
		/// </summary>
		private static string translate_from_other_lang_to_english(string line, Hashtable other_lang_ht)
		{
			line = line.HtmlToText();
			var words = Regex.Split(line, @"[\s,\.]+");
			var seperators = SplitterHelper.get_separators_array(line, words);
			string ret_line = seperators[0];
			for (int i = 0; i < words.Length; i++)
			{
				string translated_word = null;
				string set_of_three_words = null;
				// Windows grow from the current word. A later matching window overwrites the
				// translation and moves i to its last word, so the longest match wins. Separators
				// inside a consumed window are dropped.
				for (int j = i; j < words.Length && j < i + 3; j++)
				{
					if (set_of_three_words != null) set_of_three_words += " ";
					set_of_three_words += words[j];
					foreach (string key in other_lang_ht.Keys)
					{
						Match match = Regex.Match(set_of_three_words, @"^" + key + "$", RegexOptions.IgnoreCase);
						if (match.Success)
						{
							translated_word = (string)other_lang_ht[key];
							i = j;
							break;
						}
					}
				}
				if (translated_word == null)
				{
					ret_line += words[i];
				}
				else
				{
					ret_line += translated_word;
				}
				ret_line += seperators[i + 1];

			}
			return ret_line;
		}


		/// <summary>
		/// Stops at the first measure line that is not directly after the previous one. With lines
		/// ["Title", "10 x 20 cm", "30 in", "note", "5 cm"] the result is "10 x 20 cm, 30 in".
		/// </summary>
		public static string get_measure_from_description(string[] _desc_lines, bool only_first_matched_line = false)
		{
			List<string> res = new List<string>();
			int last_matched_index = -1;
			for (int i = 0; i < _desc_lines.Length; i++)
			{
				string line = _desc_lines[i];
				if (is_measure_line(line))
				{
					if (last_matched_index != -1)
						if (last_matched_index != i - 1)
							break;
					res.Add(line);
					if (only_first_matched_line)
						break;
					last_matched_index = i;
				}
			}
			return res.ToArray().JoinArray(", ");
		}

		public static bool is_measure_line(string line, bool _do_exclude_other_line = true)
		{
			if (line == null)
				return false;
			if (Regex.IsMatch(line, "dimensions variable", RegexOptions.IgnoreCase))
				return true;
			// The first alternative is a digit followed by a unit. The second is a digit, a short
			// gap, an "x" and another digit, so "24 x 36" matches without a unit.
			string measure_re = "\\d\\s*(\\(h\\))?(dia(meter)?\\s*)?(" + "mm\\.?|cm\\.?|in\\.?|inches|gr\\.?" + ")(\\b|[\\.;]|$)" + //1.3 cm 
				"|(\\d([^\\d]{0,5}\\s*){1,2}[Xx][^\\d]{0,5}\\d)"; //1-2.5 x 3.2-5

			bool is_match = RegexHelper.IsMatch(line, measure_re);
			// Exclusion is checked after matching and overrides it, so "signed, 20 x 30 cm" is not
			// a measure line.
			if (_do_exclude_other_line)
			{
				bool exclude = do_exclude_other_line(line);
				if (exclude)
				{
					return false;
				}
			}
			return is_match;
		}

		public static bool is_signed_from_description(string[] _desc_lines)
		{
			foreach (var line in _desc_lines)
			{
				// The word boundaries keep "unsigned" and "signedly" from counting.
				if (RegexHelper.IsMatch(line, @"\bsigned\b"))
					return true;
			}
			return false;
		}

		private static bool do_exclude_other_line(string line)
		{
			// Any line mentioning "size" is never excluded, whatever else it contains.
			if (Regex.IsMatch(line, "\\bsize\\b", RegexOptions.IgnoreCase))
			{
				return false;
			}
			// The alternatives are unanchored, so "titl" also hits "subtitle" and "number" hits
			// "numbers".
			bool do_exclude = RegexHelper.IsMatch(line, "titl(ed)?|number(ed)?|label(ed)?|numéroté|dated|published|signed|annotated|(an)?notation|seal of the artist|cast (in|between)|version|edition of|exhibition|from suite of|copyright|credit");
			bool do_exclude_because = RegexHelper.IsMatch(line, "inscribed|inscription|numbered|(^|\\W)n\\.\\W");
			return do_exclude || do_exclude_because;

		}

	}
}
