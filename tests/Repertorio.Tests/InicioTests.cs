/*
 * Checks the side menu, the metronome and the rating shortcut. Menu pages are opened one by one,
 * going back to search after each. The metronome test starts it, changes its tempo and bar length,
 * and stops it, counting the sounds logged in each wait, so its asserts allow a range for timing.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Repertorio.Tests
{
    public class InicioTests
    {
        [Fact]
        public void MenuAbreCadaPaginaEVoltarTrazABusca()
        {
            var paginas = new[] { "Músicas Baixadas", "Importar Música", "Meus Repertórios", "Importar Repertório", "(MusicaMetronomo)" };
            // Ten commands: menu 1, back, menu 2, back, and so on up to menu 5.
            var comandos = Enumerable.Range(1, 5).SelectMany(i => new[] { "menu " + i, "back" }).ToArray();
            var tela = new Telefone().Usar(comandos);

            Assert.Contains("menu: 0 Buscar Músicas | 1 Músicas Baixadas | 2 Importar Música | 3 Meus Repertórios | 4 Importar Repertório | 5 Metrônomo", tela.Tudo);
            Assert.DoesNotContain("[erro]", tela.Tudo);
            for (int i = 1; i <= 5; i++)
            {
                Assert.Contains("==== " + paginas[i - 1], tela.Depois("menu " + i));
                // The i-th back is the one after menu i, and each lands on the search page.
                Assert.Contains("==== Buscar Músicas", tela.Depois("back", i));
            }
            Assert.Contains("Você não baixou nenhuma música ainda.", tela.Depois("menu 1"));
            Assert.Contains("Você não possui nenhum repertório", tela.Depois("menu 3"));
        }

        [Fact]
        public void MetronomoContaOCompassoEAcentuaOUltimoTempo()
        {
            var tela = new Telefone().Usar("menu 5", "tap btnPlayMetronome", "wait 3", "slide _SliderCompasso 3", "wait 4",
                "slide _SliderBPM 60", "wait 3", "tap btnPlayMetronome", "wait 1",
                "slide _SliderBPM 120", "slide _SliderCompasso 12", "tap btnPlayMetronome", "wait 3", "slide _SliderCompasso 2", "wait 2");

            // Sound names heard in the first three seconds at the default setting; the range
            // absorbs timer jitter.
            var quatro = Regex.Matches(tela.Depois("wait 3"), @"\[som\] (\w+)\.wav").Select(m => m.Groups[1].Value).ToList();
            Assert.InRange(quatro.Count, 5, 7);
            var compasso = quatro.IndexOf("compasso");
            Assert.True(compasso >= 0);
            // After the first accent come three plain beats, so the default bar has four beats;
            // the next sound, if it was captured, is an accent again.
            Assert.All(quatro.Skip(compasso + 1).Take(3), s => Assert.Equal("bpm", s));
            Assert.Equal("compasso", quatro.Skip(compasso + 4).DefaultIfEmpty("compasso").First());

            var tres = string.Join(",", Regex.Matches(tela.Depois("wait 4"), @"\[som\] (\w+)\.wav").Select(m => m.Groups[1].Value));
            // With the bar set to three, the accent returns after two plain beats.
            Assert.Contains("compasso,bpm,bpm,compasso", tres);

            // At 60 BPM three seconds hold about three beats, allowed from 2 to 4.
            var lento = Regex.Matches(tela.Depois("wait 3", 2), @"\[som\]").Count;
            Assert.InRange(lento, 2, 4);

            // Stopping keeps the 60 BPM setting and resets the counter shown to 0.
            Assert.Contains("<_SliderBPM = 60>", tela.Depois("tap btnPlayMetronome", 2));
            Assert.Matches(@"==== \(MusicaMetronomo\)\n0 ", tela.Depois("tap btnPlayMetronome", 2));
            Assert.DoesNotContain("[som]", tela.Depois("wait 1"));

            // A bar shortened below the beat already counted ends at the next beat.
            Assert.DoesNotContain("compasso", tela.Depois("wait 3", 3));
            Assert.Contains("[som] compasso.wav", tela.Depois("wait 2"));
        }

        [Fact]
        public void AvaliarMostraOToastEAbreALoja()
        {
            // Rating shows a request toast and opens the store page.
            var depois = new Telefone().Usar("tap Avalie").Depois("tap Avalie");

            Assert.Contains("[toast] Por favor, nos ajude concedendo uma avaliação.", depois);
            Assert.Contains("[navegador] https://play.google.com/store/apps/details?id=", depois);
        }
    }
}
