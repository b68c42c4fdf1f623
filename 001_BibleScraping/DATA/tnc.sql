-- Table tnc of DATA/TNC.mdb, as Form1 reads and writes it: one row for each verse of the
-- database's numbering (book_n as Form1 maps the book names), made before a run; the scrape
-- fills romanian_verse.
CREATE TABLE tnc (
    book_n INTEGER NOT NULL,
    chap_n INTEGER NOT NULL,
    verse_n INTEGER NOT NULL,
    romanian_verse TEXT,
    PRIMARY KEY (book_n, chap_n, verse_n)
);
