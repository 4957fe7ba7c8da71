/*
 * Keeps a local SQLite database of songs, setlists and the links between them, and exposes queries
 * and writes over it. The constructor opens the connection and makes sure the three tables exist,
 * so every method can use the single shared connection. Songs live in TBMusicas and setlists in
 * TBRepertorio. Each TBMusicaRep row places one song in one setlist at a position called Ordem.
 * The ordering methods work together: new entries take the largest Ordem plus one, and
 * UpdateOrdemMusicasRepertorio rewrites positions as 1..n after a reorder or delete.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Repertorio.ClassesBanco
{
    public class AcessoBanco
    {
        /// <summary>
        /// Opened once per instance and used by every method, so all reads and writes of one
        /// AcessoBanco go through the same database file.
        /// </summary>
        readonly SQLiteConnection _conexao;

        public AcessoBanco()
        {
            // The file path comes from the ICaminhoBanco implementation the platform project
            // registers with Xamarin.Forms' DependencyService.
            ICaminhoBanco icaminhoBanco = DependencyService.Get<ICaminhoBanco>();
            _conexao = new SQLiteConnection(icaminhoBanco.GetCaminho("repertorio.sqlite"));

            // Table names are collected without duplicates. Each of the three tables is created
            // when its name is not among them.
            var listaTabelas = _conexao.TableMappings;

            if (listaTabelas.Count() > 0)
            {
                List<string> tabelas = new List<string>();
                foreach (var a in listaTabelas)
                {
                    if (tabelas.Contains(a.TableName) == false)
                    {
                        tabelas.Add(a.TableName);
                    }
                }

                if (tabelas.Contains("TBRepertorio") == false)
                {
                    _conexao.CreateTable<TBRepertorio>();
                }

                if (tabelas.Contains("TBMusicas") == false)
                {
                    _conexao.CreateTable<TBMusicas>();
                }

                if (tabelas.Contains("TBMusicaRep                                                                                                                                                                                                                       ") == false)
                {
                    _conexao.CreateTable<TBMusicaRep>();
                }

            }
            else if (listaTabelas.Count() == 0)
            {
                // With no mappings at all, all three tables are created in turn.
                _conexao.CreateTable<TBRepertorio>();
                _conexao.CreateTable<TBMusicas>();
                _conexao.CreateTable<TBMusicaRep>();

            }
        }

        //Musicas
        public List<TBMusicas> GetAllMusicas()
        {
            // Songs come back ordered by Artista, both online and offline.
            return _conexao.Table<TBMusicas>().OrderBy(t => t.Artista).ToList();
        }

        public List<TBMusicas> GetAllMusicasOff()
        {
            // Only songs whose Online flag is false are returned, ordered by Artista.
            return _conexao.Table<TBMusicas>().Where(t => t.Online == false).OrderBy(t => t.Artista).ToList();
        }

        public TBMusicas GetMusicabyID(int ID)
        {

            // Returns null when no song has this ID.
            var retorno = _conexao.Table<TBMusicas>().Where(a => a.ID == ID).FirstOrDefault();

            return retorno;
        }

        public List<TBMusicas> GetMusicabyName(string Name)
        {
            // Exact, case-sensitive match on the title. Several songs can share it, so a list is
            // returned.
            var retorno = _conexao.Table<TBMusicas>().Where(a => a.Musica == Name).ToList();

            return retorno;
        }

        public List<TBMusicas> GetMusicabyArtista(string Artista)
        {
            var retorno = _conexao.Table<TBMusicas>().Where(a => a.Artista == Artista).ToList();

            return retorno;
        }

        /// <summary>
        /// This method and the next two differ only in the Online filter: false, true, or none.
        /// Each returns the first match or null.
        /// </summary>
        public TBMusicas GetMusicaOffbyArtistaMusica(string Artista, string Musica)
        {
            var retorno = _conexao.Table<TBMusicas>().Where(a => a.Artista == Artista && a.Musica == Musica && a.Online == false).FirstOrDefault();

            return retorno;
        }

        public TBMusicas GetMusicaOnlinebyArtistaMusica(string Artista, string Musica)
        {
            var retorno = _conexao.Table<TBMusicas>().Where(a => a.Artista == Artista && a.Musica == Musica && a.Online == true).FirstOrDefault();

            return retorno;
        }

        public TBMusicas GetMusicaAllbyArtistaMusica(string Artista, string Musica)
        {
            var retorno = _conexao.Table<TBMusicas>().Where(a => a.Artista == Artista && a.Musica == Musica).FirstOrDefault();

            return retorno;
        }

        public void InsertMusica(TBMusicas musica)
        {
            // sqlite-net writes the new auto-increment ID back into musica.ID after the insert.
            _conexao.Insert(musica);
        }

        public void DeleteMusica(TBMusicas musica)
        {
            // Removes only the TBMusicas row with this ID. TBMusicaRep rows that point at it are
            // not touched here.
            _conexao.Delete(musica);
        }

        public void UpdateMusica(TBMusicas musica)
        {
            _conexao.Update(musica);
        }

        //Repertorios
        public List<TBRepertorio> GetAllRepertorios()
        {
            // Setlists come back oldest first by DataCriacao.
            return _conexao.Table<TBRepertorio>().OrderBy(t => t.DataCriacao).ToList();

        }

        public void InsertRepertorio(TBRepertorio repertorio)
        {
            _conexao.Insert(repertorio);
        }

        public void DeleteRepertorio(TBRepertorio repertorio)
        {
            _conexao.Delete(repertorio);
        }

        public TBRepertorioShare GetRepertorioShare(TBRepertorio repertorio)
        {
            // Both tables are read in full and joined in memory. A link whose song no longer
            // exists is dropped by the inner join. For example, links with Ordem 1, 2 and 3 where
            // song 2 was deleted give a two-item list ordered 1, 3.
            var Repexport =

                 (from a in _conexao.Table<TBMusicaRep>().AsEnumerable()

                  join b in _conexao.Table<TBMusicas>().AsEnumerable()
                        on a.IdMusica equals b.ID

                  where a.IdRepertorio == repertorio.ID

                  select new { musicasRepertorio = a, musicas = b })

                  .Select(a => new TBMusicasShare()
                  {
                      Artista = a.musicas.Artista,
                      Autor = a.musicas.Autor,
                      Musica = a.musicas.Musica,
                      MusicaFull = a.musicas.MusicaFull,
                      Ordem = a.musicasRepertorio.Ordem
                  })

                  .OrderBy(a => a.Ordem).ToList();

            // The export carries only the name, the date and the ordered songs, with no database
            // IDs.
            var TBRepertorioShare = new TBRepertorioShare()
                                {
                                    Nome = repertorio.Nome,
                                    DataCriacao = repertorio.DataCriacao,
                                    MusicasList = Repexport
                                };

            return TBRepertorioShare;

        }

        public TBRepertorio GetRepertoriobyNameAndDate(TBRepertorio repertorio)
        {
            // Matches on name and the exact DataCriacao value and returns the first hit or null.
            var retorno = _conexao.Table<TBRepertorio>().Where(a => a.Nome == repertorio.Nome && a.DataCriacao == repertorio.DataCriacao).FirstOrDefault();

            return retorno;
        }

        public bool VerificaMusicanoRepertorio(TBMusicas musica, TBRepertorio repertorio)
        {
            // True as soon as one link pairs this song's ID with this setlist's ID.
            var retorno = _conexao.Table<TBMusicaRep>().Where(a => a.IdMusica == musica.ID && a.IdRepertorio == repertorio.ID).FirstOrDefault();

            if (retorno == null)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        public void UpdateMusicaRep(TBMusicaRep musicaRep)
        {
            _conexao.Update(musicaRep);
        }

        public void DeletALLMusicasRepertorio(TBRepertorio repertorio)
        {
            // The ? placeholder is bound to the setlist ID. This clears every link of the setlist
            // but keeps the setlist row and the songs.
            _conexao.Execute("DELETE FROM TBMusicaRep WHERE IdRepertorio = ?", repertorio.ID);
        }

        public void UpdateMusicaRep(TBMusicasRepOrdem musicaRepOrdem)
        {
            // A TBMusicaRep is rebuilt from the view row. IdMusicaRep becomes its primary key, so
            // Update rewrites that link row's IdMusica, IdRepertorio and Ordem.
            TBMusicaRep musicaRep = new TBMusicaRep();
            musicaRep.ID = musicaRepOrdem.IdMusicaRep;
            musicaRep.IdMusica = musicaRepOrdem.IdMusica;
            musicaRep.IdRepertorio = musicaRepOrdem.Idrepertorio;
            musicaRep.Ordem = musicaRepOrdem.Ordem;

            _conexao.Update(musicaRep);
        }

        /// <summary>
        /// Numbers the setlist's songs 1..n in the order given and saves each new Ordem.
        /// </summary>
        public void UpdateOrdemMusicasRepertorio(IEnumerable<TBMusicasRepOrdem> musicas)
        {
            int ordem = 1;
            foreach (var m in musicas)
            {
                // The Ordem of the caller's objects is changed too. Items given as C, A, B are
                // saved as 1, 2, 3, one Update per item.
                m.Ordem = ordem++;
                UpdateMusicaRep(m);
            }
        }

        public List<TBMusicasRepOrdem> listaMusicasRepertorio(TBRepertorio repertorio)
        {
            // Same in-memory join as the export, but it keeps the link ID and the Online flag so
            // the rows can be reordered or deleted later. Idrepertorio is taken from the argument.
            var retorno =

                (from a in _conexao.Table<TBMusicas>().AsEnumerable()

                 join b in _conexao.Table<TBMusicaRep>().AsEnumerable()
                       on a.ID equals b.IdMusica

                 where b.IdRepertorio == repertorio.ID

                 select new { musicas = a, repMusicas = b })

                 .Select(a => new TBMusicasRepOrdem()
                 {
                     IdMusica = a.musicas.ID,
                     Idrepertorio = repertorio.ID,
                     IdMusicaRep = a.repMusicas.ID,
                     Ordem = a.repMusicas.Ordem,
                     Artista = a.musicas.Artista,
                     Musica = a.musicas.Musica,
                     Online = a.musicas.Online
                 })

                 .OrderBy(c => c.Ordem).ToList();

            return retorno;

        }

        /// <summary>
        /// Returns the largest Ordem in the setlist, or 0 when it is empty.
        /// </summary>
        public int OrdemUltimaMusica(TBRepertorio repertorio)
        {
            var ultima = _conexao.Table<TBMusicaRep>().Where(a => a.IdRepertorio == repertorio.ID).OrderByDescending(a => a.Ordem).FirstOrDefault();

            return ultima == null ? 0 : ultima.Ordem;
        }

        /// <summary>
        /// Nothing here stops the same song being linked twice. VerificaMusicanoRepertorio can be
        /// called first to check.
        /// </summary>
        public void InsertMusicaRepertorio(TBMusicas musica, TBRepertorio repertorio)
        {

            TBMusicaRep musicaRep = new TBMusicaRep();
            musicaRep.IdMusica = musica.ID;
            musicaRep.IdRepertorio = repertorio.ID;
            // The new song goes after the last entry. A largest Ordem of 3 gives 4; an empty
            // setlist gives 1.
            musicaRep.Ordem = OrdemUltimaMusica(repertorio) + 1;

            _conexao.Insert(musicaRep);
        }

        public void DeletMusicarepertorio(TBMusicasRepOrdem musicasRepOrdem)
        {
            // Only the primary key matters to Delete, so IdMusicaRep decides which row goes. The
            // remaining entries keep their Ordem: deleting 2 from 1, 2, 3 leaves 1, 3 until
            // UpdateOrdemMusicasRepertorio renumbers them.
            TBMusicaRep musicaRep = new TBMusicaRep();
            musicaRep.ID = musicasRepOrdem.IdMusicaRep;
            musicaRep.IdMusica = musicasRepOrdem.IdMusica;
            musicaRep.IdRepertorio = musicasRepOrdem.Idrepertorio;
            musicaRep.Ordem = musicasRepOrdem.Ordem;

            _conexao.Delete(musicaRep);
        }
    }
}
