/*
 * Defines the link row that places one song in one setlist at a position, and a flat view that
 * joins that link with song fields for listing and reordering.
 */
using SQLite;

namespace Repertorio.ClassesBanco
{
    [Table("TBMusicaRep")]
    public class TBMusicaRep{
        [PrimaryKey, AutoIncrement, Column("ID")]
        public int ID { get; set; }
        public int IdMusica { get; set; }
        public int IdRepertorio { get; set; }
        public int Ordem { get; set; }
    }

    public class TBMusicasRepOrdem{
        public int IdMusica { get; set; }
        public int Idrepertorio { get; set; }
        public int IdMusicaRep { get; set; }
        public int Ordem { get; set; }
        public string Artista { get; set; }
        public string Musica { get; set; }
        public bool Online { get; set; }

    }

}
