/*
 * Builds four lookup tables, for French, Italian, German and Spanish, that map words and phrases
 * describing an artwork's medium to an English term. The data lives in one list of Trans_item
 * rows, one row per English term with its rendering in each language. The static constructor walks
 * that list in order and copies each non-empty foreign string into the matching Hashtable, with
 * the English string as the value. Static field initializers run in textual order before the
 * constructor body, so the tables and the list already exist when the constructor runs. Only the
 * four tables are reachable from outside, because the list and the row type are private.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using HtmlAgilityPack;
using System.Web;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Helpers
{
    /// <summary>
    /// Has no instance state: the tables are filled once, by the static constructor, the first time
    /// any member of the class is touched.
    /// </summary>
    static class MediumTranslator
    {
        /// <summary>
        /// Keys are foreign strings exactly as written in trans_list, after comma splitting and
        /// trimming, and values are the English column. Hashtable uses default string equality, so
        /// case counts: "Gold" and "gold" would be separate keys.
        /// </summary>
        public static Hashtable french_trans_ht = new Hashtable();
        /// <summary>
        /// Filled the same way as french_trans_ht, from the italian column.
        /// </summary>
        public static Hashtable italian_trans_ht = new Hashtable();
        /// <summary>
        /// Filled the same way as french_trans_ht, from the german column.
        /// </summary>
        public static Hashtable german_trans_ht = new Hashtable();
        /// <summary>
        /// Filled the same way as french_trans_ht, from the spanish column.
        /// </summary>
        public static Hashtable spanish_trans_ht = new Hashtable();

        /// <summary>
        /// One row of the vocabulary: the English term plus its rendering in each of the four
        /// languages. Any foreign field may be null or empty, which keeps that row out of that
        /// language's table, as in the first "mixed media" row.
        /// </summary>
        private class Trans_item
        {
            /// <summary>
            /// The value stored in every table for this row; it is never used as a key.
            /// </summary>
            public string english;
            public string french;
            public string italian;
            public string german;
            public string spanish;
            /// <summary>
            /// Assigns the five arguments in order, English first, and keeps a null argument as
            /// null.
            /// </summary>
            public Trans_item(string _english, string french_re, string italian_re, string german_re, string spanish_re)
            {
                this.english = _english;
                this.french = french_re;
                this.italian = italian_re;
                this.german = german_re;
                this.spanish = spanish_re;
            }
        }

        /// <summary>
        /// Row order decides which English term wins when two rows give the same foreign string,
        /// because the constructor keeps the first one. French "gravure" appears for "etching" and
        /// then "engraving", so it maps to "etching". Italian "gesso" maps to "plaster", not
        /// "chalk", and Italian "smalto" maps to "glaze", not "enamel". Strings may contain
        /// characters such as ?, |, parentheses and brackets, and the code here stores them
        /// verbatim as keys without interpreting them.
        /// </summary>
        private static List<Trans_item> trans_list = new List<Trans_item>()
        {
            new Trans_item("on", "sur", "a", "auf", "sobre"),
            new Trans_item("applied", "appliqu?", "applicata", "angewandt", "aplicado"),
            new Trans_item("painting", "peinture", "pittura", "malerei", "pintura"),
            new Trans_item("poster", "affiche", "poster", "plakat", "póster"),
            new Trans_item("print", "impression", "stampa", "drucken", "impresión"),
            new Trans_item("fluorescent light", "lumi?re fluorescente", "luce fluorescente", "leuchtstofflampe", "luz fluorescente"),
            new Trans_item("light", "lumi?re", "luce", "licht", "ligero"),
            new Trans_item("laser", "laser", "laser", "laser", "láser"),
            new Trans_item("projector", "projecteur", "proiettore", "projektor", "proyector"),
            new Trans_item("projector lamp", "lampe de projecteur", "lampada del proiettore", "projektorlampe", "lámpara de proyector"),
            new Trans_item("bronze", "bronze", "bronzo", "bronze", "bronce"),
            new Trans_item("woodcut", "gravure sur bois", "xilografia", "holzschnitt", "xilografía"),
            new Trans_item("albumen print", "?preuve ? l'albumine", "positivo all'albumina", "albuminpapier", "impresión del albumen"),
            new Trans_item("monotype", "monotype", "monotipo", "monotypie", "monotipia"),
            new Trans_item("monoprint", "monotype", "monoprint", "monoprint", "monoprint"),
            new Trans_item("etching", "gravure", "acquaforte", "ätzen", "aguafuerte"),
            new Trans_item("engraving", "gravure", "incisione", "gravur", "grabado"),
            new Trans_item("drypoint", "pointe sèche", "puntasecca", "kaltnadelradierung", "punta seca"),
            new Trans_item("black chalk", "pierre noire", "gessetto nero", "schwarze kreide", "lápiz negro"),
            new Trans_item("red chalk", "craie rouge", "gesso rosso", "rötel", "sanguina"),
            new Trans_item("etchings", "gravures", "incisioni", "radierungen", "grabados"),
            new Trans_item("chromogenic print", "?preuve ? d?veloppement chromog?ne", "print cromogenico", "chromogenen druck", "impresión cromogénico"),
            new Trans_item("c-print", "c-print", "c-print", "c-print", "c-print"),
            new Trans_item("lithographs", "lithographies", "litografie", "lithographien, Lithografie", "litografías"),
            new Trans_item("serigraphy", "s?rigraphie", "serigrafia", "siebdruck", "serigrafía"),
            new Trans_item("silkscreen", "s?rigraphie", "serigrafia", "siebdruck", "serigrafía"),
            new Trans_item("patina", "patine", "patina", "patina", "pátina"),
            new Trans_item("lead", "conduire|(mine de plomb)", "lead", "führen", "dirigir"),
            new Trans_item("plastic", "plastique", "plastica", "kunststoff", "el plastico"),
            new Trans_item("collage", "collage", "collage", "collage", "collage"),
            new Trans_item("linocut", "linogravure", "linoleum", "linolschnitt", "linograbado"),
            new Trans_item("ceramic", "céramique", "ceramica", "keramisch", "cerámico"),
            new Trans_item("acrylic resin", "résine acrylique", "resina acrilica", "acrylharz", "resina acrilica"),
            new Trans_item("brass", "laiton", "ottoni", "messing", "latón"),
            new Trans_item("nickel", "nickel", "nickel", "nickel", "níquel"),
            new Trans_item("collotype", "phototypie", "collotipia", "lichtdruck", "fototipia"),
            new Trans_item("marble", "marbre", "marmo", "marmor", "mármol"),
            new Trans_item("alabaster", "alb?tre", "alabastro", "alabaster", "alabastro"),
            new Trans_item("tapestry", "tapisserie", "arazzo", "wandteppich", "tapiz"),
            new Trans_item("cyanotype", "cyanotype", "cianotipia", "cyanotype", "cyanotype"),
            new Trans_item("photograph", "photo", "fotografare", "foto", "fotografía"),
            new Trans_item("sandstone", "grès", "arenaria", "sandstein", "arenisca"),
            new Trans_item("woodblock", "graveur", "xilografia", "holzschnitt|graveur|xylographie", "bloque de madera"),
            new Trans_item("steel", "acier", "acciaio", "stahl", "acero"),
            new Trans_item("ivory", "ivoire", "avorio", "elfenbein", "Marfil"),
            new Trans_item("glass", "verre", "vetro", "glas", "vaso"),
            new Trans_item("silicone", "silicone", "silicone", "silikon", "silicona"),
            new Trans_item("appliqu? blanket", "couverture appliqu?", "coperta appliqu?", "appliqu decke", "Appliqu? cobija"),
            new Trans_item("cast iron", "fonte", "ghisa", "gusseisen", "hierro fundido"),
            new Trans_item("aluminium", "aluminium", "alluminio", "aluminium", "aluminio"),
            new Trans_item("synthetic polymer", "polymère synthétique", "polimero sintetico", "synthetische polymer", "polímero sintético"),
            new Trans_item("synthetic resin", "résine synthétique", "resina sintetica", "kunstharz", "resina sintética"),
            new Trans_item("polished silver", "argent poli", "argento lucidato", "silber poliert", "plata pulida"),
            new Trans_item("iron", "fer", "ferro", "eisen", "hierro"),
            new Trans_item("cotton", "coton", "cotone", "baumwolle", "algodón"),
            new Trans_item("polyester", "polyester", "poliestere", "polyester", "poliéster"),
            new Trans_item("nylon", "nylon", "nylon", "nylon", "nylon"),
            new Trans_item("vinyl", "vinyle", "vinile", "vinyl", "vinilo"),
            new Trans_item("leather", "cuir", "cuoio", "leder", "cuero"),
            new Trans_item("magnet", "aimant", "magnete", "magnet", "imán"),
            new Trans_item("plaster", "plâtre", "gesso", "putz", "yeso"),
            new Trans_item("terracotta", "terre cuite", "terracotta", "terrakotta", "terracota"),
            new Trans_item("rice paper", "papier de riz", "carta di riso", "reispapier", "papel de arroz"),
            new Trans_item("ricepaper", "ricepaper", "carta di riso", "reispapier", "papel de arroz"),
            new Trans_item("bodycolou?r", "bodycolou?r", "r bodycolou?r", "deckfarbe", "bodycolou? r"),
            new Trans_item("cartone", "cartone", "cartone", "cartone", "CARTONE"),
            new Trans_item("embroidery", "broderie", "ricamo", "stickerei", "bordado"),
            new Trans_item("glaze", "vernis", "smalto", "politur", "vidriado"),
            new Trans_item("glazed", "vitré", "smaltato", "glasiert", "vidriado"),
            new Trans_item("painted in color", "peint en couleur", "dipinto in colore", "in farbe lackiert", "pintado en el color de"),
            new Trans_item("earthenware", "faïence", "terracotta", "töpferwaren", "loza de barro"),            
            new Trans_item("dye destruction print", "teindre destruction impression", "dye distruzione di stampa", "farbstoff zerstörung druck", "impresión destrucción de tinte"),
            new Trans_item("oil", "huile", "olio", "öl|oel", "(petr)?óleo"),
            new Trans_item("lithograph", "lithographe", "litografia", "lithographie", "litografía"),
            new Trans_item("color lithograph", "lithographie en couleurs", "litografia a colori", "farblithographie", "litografía de color"),
            new Trans_item("watercolor", "aquarelle", "acquerello", "aquarell", "acuarela"),
            new Trans_item("gouache", "gouache", "gouache", "gouache", "gouache"),
            new Trans_item("pastel", "pastel", "pastel", "pastell", "pastel"),
            new Trans_item("pencils?", "crayons?", "matit[ae]", "bleistifte?", "lápiz|lápices"),
            new Trans_item("crayon", "crayon", "a pastello", "buntstift", "lápiz de color"),
            new Trans_item("screenprint", "sérigraphie", "serigrafia", "siebdruck", "captura de pantalla"),
            new Trans_item("color screenprint", "couleur Sérigraphie", "serigrafia a colori", "farbsiebdruck", "serigrafía de color"),
            new Trans_item("mixed media", null, null, "mischtechnik", null),
            new Trans_item("mixed", "mixtes", "mista", "gemischt", "mixta"),
            new Trans_item("silver print", "silver print", "print silver", "silberdruck", "impresión de plata"),
            new Trans_item("ink", "encre", "inchiostro", "tinte,tusche", "tinta"),
            new Trans_item("pen", "stylo", "penna", "stift", "bolígrafo"),
            new Trans_item("graphite", "graphite", "grafite", "graphit", "grafito"),
            new Trans_item("acrylic", "acrylique", "acrilico", "Acryl", "acrílico"),
            new Trans_item("paint", "peindre", "vernice", "farbe", "pintar"),
            new Trans_item("metal", "métal", "metal", "metall", "metal"),
            new Trans_item("felt", "feutre", "sentito", "filz", "sintió"),
            new Trans_item("tip", "pointe", "tip", "spitze", "propina"),
            new Trans_item("tempera", "détrempe", "tempera", "tempera", "pintura al temple"),
            new Trans_item("gold", "gold", "oro", "Gold", "oro"),
            new Trans_item("wood", "bois", "legno", "holz", "madera"),
            new Trans_item("beech", "hêtre", "faggio", "buche", "haya"),
            new Trans_item("aquatint", "aquatinte", "acquatinta", "aquatinta", "acuatinta"),
            new Trans_item("colou?r(ed)?", "couleur|coloré", "colore|colorato", "farbe|farbig", "color(es)?"),
            new Trans_item("drawing", "dessin", "disegno", "zeichnung", "dibujo"),
            new Trans_item("pigments", "pigments", "pigmenti", "pigmente", "pigmentos"),
            new Trans_item("charcol", "charcol", "Charcol", "charcol", "charcol"),
            new Trans_item("charcoal", "charbon de bois", "carbone", "holzkohle", "carbón"),
            new Trans_item("chalk", "craie", "gesso", "kreide", "tiza"),
            new Trans_item("ripolin", "ripolin", "ripolin", "ripolin", "ripolin"),
            new Trans_item("enamel", "émail", "smalto", "schmelz", "esmalte"),
            new Trans_item("screenprints", "sérigraphies", "serigrafie", "siebdrucke", "serigrafías"),
            new Trans_item("linocuts", "linogravures", "incisioni su linoleum", "linolschnitte", "linocuts"),
            new Trans_item("oils tick", "huiles tick", "oli tick", "öle ankreuzen", "aceites garrapata"),
            new Trans_item("canvas", "toile", "tela", "leinwand", "lona"),
            new Trans_item("copper", "cuivre", "rame", "kupfer", "cobre"),
            new Trans_item("wood relief", "relief en bois", "Sollievo di legno", "holzrelief", "relieve en madera"),
            new Trans_item("panel", "panneau", "pannello", "verkleidung", "panel"),
            new Trans_item("board", "conseil", "board", "brett", "tablero"),
            new Trans_item("paper", "papier", "carta", "papier", "papel"),
            new Trans_item("masonite", "masonite", "masonite", "holzfaserplatte", "masonite"),
            new Trans_item("cardboard", "carton", "cartone", "karton", "cartón"),
            new Trans_item("canvasboard", "canvasboard", "canvasboard", "canvas", "canvasboard"),
            new Trans_item("canvas board", "le panneau de toile", "cartone telato", "leinwand bord", "tablero de la lona"),
            new Trans_item("linen", "lin", "biancheria", "leinen", "lino"),
            new Trans_item("textile", "textile", "tessile", "textil", "textil"),
            new Trans_item("laminate", "stratifié", "laminato", "schichtstoff", "laminado"),
            new Trans_item("hardboard", "isorel", "PFL", "hartfaserplatte", "madera prensada"),
            new Trans_item("fiberglass", "fibre de verre", "fibra di vetro", "fiberglas", "fibra de vidrio"),
            new Trans_item("burlap", "toile de jute", "tela", "sackleinen", "arpillera"),
            new Trans_item("the", "le", "il", "die", "el"),
            new Trans_item("stencil", "pochoir", "stampino", "schablone", "plantilla"),
            new Trans_item("painted", "peint", "dipinto", "gemalt", "pintado"),
            new Trans_item("wallpaper", "papier peint", "carta da parati", "tapete", "papel pintado"),
            new Trans_item("laminated paper", "papier-collé", "carta plastificata", "hartpapier", "papel laminado"),
            new Trans_item("sepia", "sépia", "nero di seppia", "sepia", "sepia"),
            new Trans_item("monochrome", "camaïeu", "monocromo", "einfarbig", "monocromo"),
            new Trans_item("coal", "charbon", "carbone", "kohle", "carbón"),
            new Trans_item("mixed media", "médias mixtes", "tecnica mista", "gemischte Medien", "técnica mixta"),
            new Trans_item("diptych", "diptyque", "dittico", "diptychon", "díptico")
        };


        /// <summary>
        /// Runs once, before the first access to any member of the class and after the static
        /// fields above have been initialized.
        /// </summary>
        static MediumTranslator()
        {
            // Worked example with the two "mixed media" rows: the first adds only German
            // "mischtechnik". The second row's French, Italian and Spanish fields are new, so it
            // adds "médias mixtes", "tecnica mista" and "técnica mixta", plus German "gemischte
            // Medien", all mapped to "mixed media".
            foreach (var tt in trans_list)
            {
                // The Contains test compares the whole field before splitting. It skips exact
                // duplicates such as French "monotype" on the "monoprint" row, so that key keeps
                // the value "monotype". For a comma-separated field it checks the joined text, not
                // each piece.
                if (!string.IsNullOrEmpty(tt.french) && !french_trans_ht.Contains(tt.french))
                {
                    add_to_trans_ht(french_trans_ht, tt.french, tt.english);
                }

                // The same rule applies for Italian: "xilografia" is added by "woodcut" and
                // skipped on "woodblock", and "tela" goes to "canvas", not "burlap".
                if (!string.IsNullOrEmpty(tt.italian) && !italian_trans_ht.Contains(tt.italian))
                {
                    add_to_trans_ht(italian_trans_ht, tt.italian, tt.english);
                }

                // The same rule applies for German: "siebdruck" first comes from "serigraphy", so
                // the "silkscreen" and "screenprint" rows skip it.
                if (!string.IsNullOrEmpty(tt.german) && !german_trans_ht.Contains(tt.german))
                {
                    add_to_trans_ht(german_trans_ht, tt.german, tt.english);
                }                

                // The same rule applies for Spanish: "vidriado" maps to "glaze" because that row
                // comes before "glazed".
                if (!string.IsNullOrEmpty(tt.spanish) && !spanish_trans_ht.Contains(tt.spanish))
                {
                    add_to_trans_ht(spanish_trans_ht, tt.spanish, tt.english);
                }
            }
        }

        /// <summary>
        /// Splits a field on commas, so one row can contribute several keys with the same English
        /// value. Hashtable.Add throws if a key already exists, so a piece repeated across rows
        /// would make the static constructor fail and leave the class unusable. The Contains checks
        /// in the constructor only guard the unsplit field.
        /// </summary>
        private static void add_to_trans_ht(Hashtable trans_ht, string trans_items, string trans_item_english)
        {
            // Trim removes the space after a comma, so German "lithographien, Lithografie" becomes
            // the keys "lithographien" and "Lithografie", both mapped to "lithographs". Likewise
            // "tinte,tusche" gives "tinte" and "tusche" for "ink". Only commas split a field, so
            // "öl|oel" stays a single key.
            foreach (var trans_item in trans_items.Split(',').Select(s => s.Trim()))
            {
                // A field without commas yields one piece, the field itself, so most rows add
                // exactly one key per language.
                trans_ht.Add(trans_item, trans_item_english);
            }
        }
    }
}
