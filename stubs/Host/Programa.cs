// The start on this machine: stands in for the phone (see Plataforma.cs and Tela.cs) and for the
// song services (Servicos.cs), starts the app and reads the user's commands, one a line.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Plugin.Permissions;
using Repertorio;
using Repertorio.AudioPlayer;
using Repertorio.ClassesAPI.MusicasAPI;
using Repertorio.ClassesAPI.MusicasAPI.LyricsFreak;
using Repertorio.ClassesBanco;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    static class Programa
    {
        static void Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            // Formats always follow pt-BR here; on a phone they follow the device's language
            // settings.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("pt-BR");
            var dados = Environment.GetEnvironmentVariable("REPERTORIO_DADOS")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Repertorio");
            Directory.CreateDirectory(dados);
            FileSystem.Raiz = dados;
            CrossPermissions.PastaArmazenamento = FileSystem.CacheDirectory;

            var servicos = Environment.GetEnvironmentVariable("REPERTORIO_SERVICOS")
                ?? new Servicos(Path.Combine(AppContext.BaseDirectory, "servicos.json")).Endereco;
            LetrasBR.urlServico = servicos;
            CifraClubClasses.urlServico = servicos;

            var laco = new Laco();
            SynchronizationContext.SetSynchronizationContext(laco);
            Device.PlatformServices = new Plataforma(laco);
            Device.Info = new Aparelho();
            // Always Phone here; on Android, Xamarin.Forms picks Tablet for large screens.
            Device.SetIdiom(TargetIdiom.Phone);

            var microfone = new Microfone();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Recursos());
            DependencyService.RegisterSingleton<IToast>(new Toast());
            DependencyService.RegisterSingleton<ICaminhoBanco>(new CaminhoBanco(dados));
            DependencyService.RegisterSingleton<ISpeechToText>(microfone);
            DependencyService.RegisterSingleton<IAudioPlayerService>(new AltoFalante());

            var app = new App();
            var tela = new Tela(app, microfone);
            laco.DepoisDeCada = tela.Atualizar;
            tela.Atualizar();
            laco.Assentar();
            tela.ImprimirMenu();
            tela.Imprimir();

            var comandos = new BlockingCollection<string>();
            new Thread(() =>
            {
                string linha;
                while ((linha = Console.ReadLine()) != null)
                {
                    comandos.Add(linha);
                }
                comandos.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!comandos.IsCompleted)
            {
                if (!comandos.TryTake(out var comando))
                {
                    laco.RodarUm(20);
                    continue;
                }
                if (string.IsNullOrWhiteSpace(comando))
                {
                    continue;
                }
                Console.WriteLine("> " + comando);
                try
                {
                    tela.Executar(comando);
                    tela.Atualizar();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[erro] " + ex.Message);
                }
                if (comando.StartsWith("wait "))
                {
                    laco.Rodar(TimeSpan.FromSeconds(double.Parse(comando.Substring(5), System.Globalization.CultureInfo.InvariantCulture)));
                }
                laco.Assentar();
                tela.Imprimir();
            }
            Environment.Exit(0);
        }
    }
}
