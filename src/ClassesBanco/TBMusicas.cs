/*
 * Defines the stored song row, whose ID SQLite assigns on insert, and a reduced copy used when a
 * setlist is exported. TBMusicasShare drops the ID and fields such as Letra and Cifra. It keeps
 * the identifying text plus the song's Ordem within the setlist.
 */
using SQLite;

namespace Repertorio.ClassesBanco
{
    [Table("TBMusicas")]
    public class TBMusicas
    {
        [PrimaryKey, AutoIncrement, Column("ID")]
        public int ID { get; set; }
        public string Artista { get; set; }
        public string Autor { get; set; }
        public string Musica { get; set; }
        public string MusicaFull{ get; set; }
        public string Letra { get; set; }
        public string Cifra { get; set; }
        public string Capo { get; set; }
        public string Afinacao { get; set; }
        public string Dicionario { get; set; }
        public string Youtube { get; set; }
        /// <summary>
        /// AcessoBanco's queries split songs by this flag into online and offline sets.
        /// </summary>
        public bool Online { get; set; }
        public string MusicaUrl { get; set; }
        public string CifraId { get; set; }
        public string CifraTom { get; set; }
        public string Idioma { get; set; }
        public string TraducaoLC { get; set; }
    }

    public class TBMusicasShare
    {
        public string Artista { get; set; }
        public string Autor { get; set; }
        public string Musica { get; set; }
        public string MusicaFull { get; set; }
        public int Ordem { get; set; }

    }
}
