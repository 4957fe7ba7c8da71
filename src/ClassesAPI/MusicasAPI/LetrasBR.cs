using System.Collections.Generic;

namespace Repertorio.ClassesAPI.MusicasAPI.LetrasBR
{
    /// <summary>
    /// Answer of the lyrics search: the songs whose lyrics hold the excerpt.
    /// </summary>
    public class RootObject
    {
        public Response response { get; set; }
    }

    public class Response
    {
        public List<Doc> docs { get; set; }
    }

    /// <summary>
    /// One search result: artist (art), title (txt), a positive imu for a song, and the key
    /// (full_txt) that fetches the whole song.
    /// </summary>
    public class Doc
    {
        public string art { get; set; }
        public string txt { get; set; }
        public int imu { get; set; }
        public string full_txt { get; set; }
    }

    /// <summary>
    /// A whole song as the lyrics service gives it, with the key it was fetched by.
    /// </summary>
    public class LetrasdeMusica
    {
        public List<Musica> musicas { get; set; }
        public string MusicaFull { get; set; }
    }

    /// <summary>
    /// dns, url and url_cifra name the song's chord sheet; videoYT is a YouTube video id.
    /// </summary>
    public class Musica
    {
        public string nome { get; set; }
        public string artista { get; set; }
        public string autor { get; set; }
        public string letra { get; set; }
        public string idioma { get; set; }
        public string TraducaoLC { get; set; }
        public string videoYT { get; set; }
        public string dns { get; set; }
        public string url { get; set; }
        public string url_cifra { get; set; }
    }
}
