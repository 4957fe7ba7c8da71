/*
 * Defines the stored setlist row, keyed by an auto-incremented ID, and an export shape carrying
 * its name, creation date and ordered songs without IDs.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Repertorio.ClassesBanco
{
    [Table("TBRepertorio")]
    public class TBRepertorio
    {
        [PrimaryKey, AutoIncrement, Column("ID")]
        public int ID { get; set; }
        public string Nome { get; set; }
        public DateTime DataCriacao { get; set; }
    }
    public class TBRepertorioShare
    {
        public string Nome { get; set; }
        public DateTime DataCriacao { get; set; }
        public List<TBMusicasShare> MusicasList { get; set; }

    }
}
