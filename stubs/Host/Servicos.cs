// Stand-in for the song services (lyrics search, songs and chord sheets): listens on a free
// loopback port and computes every answer from its data file, songs written for it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Host
{
    class Servicos
    {
        static readonly string[] notas = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        static readonly Dictionary<string, string> bemois = new Dictionary<string, string> { ["Db"] = "C#", ["Eb"] = "D#", ["Gb"] = "F#", ["Ab"] = "G#", ["Bb"] = "A#" };
        static readonly Regex acorde = new Regex(@"^([A-G][#b]?)([^/\s]*)(?:/([A-G][#b]?))?$");

        readonly JArray musicas;
        readonly JObject acordes;
        public readonly string Endereco;

        public Servicos(string arquivo)
        {
            var dados = JObject.Parse(File.ReadAllText(arquivo));
            musicas = (JArray)dados["musicas"];
            acordes = (JObject)dados["acordes"];

            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            Endereco = $"http://127.0.0.1:{((IPEndPoint)porta.LocalEndpoint).Port}/";
            porta.Stop();
            var ouvinte = new HttpListener();
            ouvinte.Prefixes.Add(Endereco);
            ouvinte.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var contexto = ouvinte.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Responder(contexto));
                }
            }) { IsBackground = true }.Start();
        }

        void Responder(HttpListenerContext contexto)
        {
            var q = contexto.Request.QueryString;
            Console.WriteLine("[serviço] " + contexto.Request.Url.PathAndQuery);
            object resposta;
            try
            {
                resposta = contexto.Request.Url.AbsolutePath.Trim('/') switch
                {
                    "busca" => Buscar(q["q"] ?? ""),
                    "musica" => Musica(q["full"]),
                    "cifra" => Cifra(musicas.FirstOrDefault(m => (string)m["dns"] == q["artista"] && Nome(m) == q["musica"]), 0),
                    "tom" => Cifra(musicas.FirstOrDefault(m => (string)m["cifra"]?["id"] == q["id"] && Url(m) == q["url"]), int.Parse(q["tom"] ?? "0")),
                    _ => null
                };
            }
            catch (FormatException)
            {
                resposta = null;
            }
            var corpo = Encoding.UTF8.GetBytes(resposta == null ? "{}" : JsonConvert.SerializeObject(resposta));
            contexto.Response.StatusCode = resposta == null ? 404 : 200;
            contexto.Response.ContentType = "application/json; charset=utf-8";
            contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
            contexto.Response.Close();
        }

        /// <summary>
        /// The songs whose lyrics hold the excerpt, ignoring case, accents and line breaks.
        /// </summary>
        object Buscar(string trecho)
        {
            var procurado = Normalizar(trecho);
            var docs = musicas.Where(m => procurado.Length > 0 && Normalizar((string)m["letra"]).Contains(procurado))
                .Select(m => new { art = (string)m["artista"], txt = (string)m["nome"], imu = 1, full_txt = (string)m["full"] });
            return new { response = new { docs } };
        }

        static string Normalizar(string texto)
        {
            var semAcento = new string(texto.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
            return Regex.Replace(semAcento.ToLowerInvariant(), @"[^\w]+", " ").Trim();
        }

        object Musica(string full)
        {
            var m = musicas.FirstOrDefault(x => (string)x["full"] == full);
            if (m == null)
            {
                return null;
            }
            return new
            {
                musicas = new[]
                {
                    new
                    {
                        nome = (string)m["nome"], artista = (string)m["artista"], autor = (string)m["autor"], letra = (string)m["letra"],
                        idioma = (string)m["idioma"], TraducaoLC = (string)m["traducao"], videoYT = (string)m["youtube"],
                        dns = (string)m["dns"], url = (string)m["url"], url_cifra = (string)m["url_cifra"]
                    }
                }
            };
        }

        /// <summary>
        /// The sheet's name: url_cifra, else the title's words joined by hyphens.
        /// </summary>
        static string Nome(JToken m) => string.IsNullOrEmpty((string)m["url_cifra"]) ? string.Join("-", ((string)m["nome"]).Split(' ', StringSplitOptions.RemoveEmptyEntries)) : (string)m["url_cifra"];

        static string Url(JToken m) => (string)m["dns"] + "/" + Nome(m);

        /// <summary>
        /// The sheet moved tom half steps; there is no key beyond an octave either way.
        /// </summary>
        object Cifra(JToken m, int tom)
        {
            var cifra = m?["cifra"];
            if (cifra == null || Math.Abs(tom) > 11)
            {
                return null;
            }
            var usados = new List<string>();
            var linhas = ((string)cifra["texto"]).Split('\n').Select(l => Transpor(l, tom, usados)).ToList();
            var dicionario = string.Join("\n", usados.Distinct().Select(a => $"{a}: {(string)acordes[a] ?? "?"}"));
            return new
            {
                Error = false,
                Cifra = string.Join("\n", linhas),
                Tom = tom,
                Afinacao = (string)cifra["afinacao"],
                Capo = (string)cifra["capo"],
                Dicionario = dicionario,
                CifraID = (string)cifra["id"],
                Url = Url(m)
            };
        }

        /// <summary>
        /// A chord line (every word a chord) has each chord moved, each at its own column; other
        /// lines stay as they are.
        /// </summary>
        static string Transpor(string linha, int tom, List<string> usados)
        {
            var palavras = Regex.Matches(linha, @"\S+").Cast<Match>().ToList();
            if (palavras.Count == 0 || !palavras.All(p => acorde.IsMatch(p.Value)))
            {
                return linha;
            }
            var s = new StringBuilder();
            foreach (var p in palavras)
            {
                var g = acorde.Match(p.Value).Groups;
                var novo = Nota(g[1].Value, tom) + g[2].Value + (g[3].Success ? "/" + Nota(g[3].Value, tom) : "");
                usados.Add(novo);
                s.Append(' ', Math.Max(s.Length == 0 ? 0 : 1, p.Index - s.Length));
                s.Append(novo);
            }
            return s.ToString();
        }

        static string Nota(string nota, int tom)
        {
            var i = Array.IndexOf(notas, bemois.TryGetValue(nota, out var sustenido) ? sustenido : nota);
            return notas[((i + tom) % 12 + 12) % 12];
        }
    }
}
