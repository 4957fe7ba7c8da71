using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Repertorio.Tests
{
    /// <summary>
    /// Runs the app in stubs/Host with a data folder of its own and types the user's commands.
    /// </summary>
    class Telefone
    {
        public readonly string Dados = Path.Combine(Path.GetTempPath(), "repertorio-testes", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Where the song services are, when not the host's own stand-in.
        /// </summary>
        public string Servicos;

        public Telefone()
        {
            Directory.CreateDirectory(Dados);
        }

        static string Host()
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory);
            var configuracao = bin.Parent.Name;
            var raiz = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(raiz, "stubs", "Host", "bin", configuracao, "net10.0", "Host.dll");
        }

        static IEnumerable<string> Achatar(object passo) =>
            passo is string comando ? new[] { comando } : ((IEnumerable)passo).Cast<object>().SelectMany(Achatar);

        /// <summary>
        /// Every command's screen, after the start screen.
        /// </summary>
        public Tela Usar(params object[] passos)
        {
            var comandos = Achatar(passos);
            var inicio = new ProcessStartInfo("dotnet", $"\"{Host()}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            inicio.Environment["REPERTORIO_DADOS"] = Dados;
            if (Servicos != null)
            {
                inicio.Environment["REPERTORIO_SERVICOS"] = Servicos;
            }
            inicio.StandardOutputEncoding = System.Text.Encoding.UTF8;
            using var processo = Process.Start(inicio);
            var erros = processo.StandardError.ReadToEndAsync();
            foreach (var comando in comandos)
            {
                processo.StandardInput.WriteLine(comando);
            }
            processo.StandardInput.Close();
            var saida = processo.StandardOutput.ReadToEnd();
            processo.WaitForExit();
            return new Tela(saida + erros.Result);
        }
    }

    class Tela
    {
        public readonly string Tudo;

        public Tela(string tudo) => Tudo = tudo;

        /// <summary>
        /// What was printed from the given command (its n-th run) to the next one.
        /// </summary>
        public string Depois(string comando, int vez = 1)
        {
            var partes = Regex.Split(Tudo, "^> ", RegexOptions.Multiline);
            return partes.Where(p => p.StartsWith(comando + "\n")).Skip(vez - 1).First();
        }

        public override string ToString() => Tudo;
    }
}

namespace Repertorio.Tests
{
    /// <summary>
    /// What a user does more than once, as commands.
    /// </summary>
    static class Passos
    {
        public static string Codigo(string artista, string autor, string musica, string full) =>
            $"{{\"Artista\":\"{artista}\",\"Autor\":\"{autor}\",\"Musica\":\"{musica}\",\"MusicaFull\":\"{full}\",\"Ordem\":0}}";

        public static readonly string Ponte = Codigo("Lia Serrano", "Lia Serrano e Tomás Vidal", "Ponte de Madeira", "lia-serrano/ponte-de-madeira");
        public static readonly string Mare = Codigo("Estrela do Cais", "Júlia Amaral", "Canção da Maré", "estrela-do-cais/cancao-da-mare");
        public static readonly string Cafe = Codigo("Os Lampiões", "Rui Tavares", "Café com Chuva", "os-lampioes/cafe-com-chuva");

        /// <summary>
        /// Importar Música with a song's code on the clipboard.
        /// </summary>
        public static string[] ImportarMusica(string codigo) =>
            new[] { "menu 2", "clip " + codigo, "tap btnAdicionarMusica", "tap btnPaste", "tap btnImportar" };

        /// <summary>
        /// Searches for an excerpt and adds the first result to the first setlist.
        /// </summary>
        public static string[] Adicionar(string trecho) =>
            new[] { "menu 0", "tap btnQueryAll", "type txtTrecho " + trecho, "tap btnBuscaTexto", "row 0", "tap btnAdicionar 0", "row 0", "yes", "back" };

        public static string[] CriarRepertorio(string nome) =>
            new[] { "menu 3", "tap btnAdicionarRepertorio", "type txtRepNovo " + nome, "tap btnNovoRepertorio", "tap btnEsconderStackNovoRep" };
    }
}
