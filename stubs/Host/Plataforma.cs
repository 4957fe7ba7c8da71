// Stand-in for the phone's side of Xamarin.Forms: one main loop for timers and posted work, the
// platform services, a ticker for animations, and the DependencyService parts the app asks for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Repertorio;
using Repertorio.AudioPlayer;
using Repertorio.ClassesBanco;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// The main thread: work posted to it and timers run here, one at a time. It also counts the
    /// app's HTTP requests still unanswered, through the events every HttpClient in the process sends.
    /// </summary>
    class Laco : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly BlockingCollection<Action> fila = new BlockingCollection<Action>();
        readonly List<(DateTime Quando, TimeSpan Intervalo, Func<bool> Acao)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        public readonly Thread Principal = Thread.CurrentThread;
        public Action DepoisDeCada = () => { };
        int pedidos;

        public Laco() => DiagnosticListener.AllListeners.Subscribe(this);

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener ouvinte)
        {
            if (ouvinte.Name == "HttpHandlerDiagnosticListener")
            {
                ouvinte.Subscribe(this);
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> evento)
        {
            if (evento.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref pedidos);
            }
            else if (evento.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref pedidos);
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception erro) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception erro) { }

        public override void Post(SendOrPostCallback d, object state) => fila.Add(() => d(state));

        public void Agendar(TimeSpan intervalo, Func<bool> acao)
        {
            lock (timers)
            {
                timers.Add((DateTime.UtcNow + intervalo, intervalo, acao));
            }
        }

        /// <summary>
        /// Runs one due timer or one posted piece of work, waiting up to esperaMs for it.
        /// </summary>
        public bool RodarUm(int esperaMs)
        {
            (DateTime Quando, TimeSpan Intervalo, Func<bool> Acao) timer = default;
            DateTime proximo;
            lock (timers)
            {
                var agora = DateTime.UtcNow;
                int i = timers.FindIndex(t => t.Quando <= agora);
                if (i >= 0)
                {
                    timer = timers[i];
                    timers.RemoveAt(i);
                }
                proximo = timers.Count > 0 ? timers.Min(t => t.Quando) : agora.AddMilliseconds(esperaMs);
            }
            if (timer.Acao != null)
            {
                Executar(() =>
                {
                    if (timer.Acao())
                    {
                        Agendar(timer.Intervalo, timer.Acao);
                    }
                });
                return true;
            }
            var espera = (int)Math.Clamp((proximo - DateTime.UtcNow).TotalMilliseconds, 0, esperaMs);
            if (fila.TryTake(out var acao, espera))
            {
                Executar(acao);
                return true;
            }
            return false;
        }

        void Executar(Action acao)
        {
            try
            {
                acao();
            }
            catch (Exception ex)
            {
                Console.WriteLine("[erro] " + ex);
            }
            DepoisDeCada();
        }

        public void Rodar(TimeSpan duracao)
        {
            var fim = DateTime.UtcNow + duracao;
            while (DateTime.UtcNow < fim)
            {
                RodarUm(Math.Max(1, (int)Math.Min(20, (fim - DateTime.UtcNow).TotalMilliseconds)));
            }
        }

        /// <summary>
        /// Runs until nothing has happened for a moment and no HTTP request is unanswered (at most ten seconds).
        /// </summary>
        public void Assentar()
        {
            var inicio = DateTime.UtcNow;
            var ultimo = inicio;
            while (DateTime.UtcNow - ultimo < TimeSpan.FromMilliseconds(400) && DateTime.UtcNow - inicio < TimeSpan.FromSeconds(10))
            {
                if (RodarUm(20) || Volatile.Read(ref pedidos) > 0)
                {
                    ultimo = DateTime.UtcNow;
                }
            }
        }
    }

    class Relogio : Ticker
    {
        readonly Laco laco;
        bool ligado;

        public Relogio(Laco laco) => this.laco = laco;

        protected override void EnableTimer()
        {
            if (ligado)
            {
                return;
            }
            ligado = true;
            // Frames come from a fixed 16 ms timer on the main loop here, whereas on Android
            // Xamarin.Forms paces animation frames by the display refresh.
            laco.Agendar(TimeSpan.FromMilliseconds(16), () =>
            {
                if (ligado)
                {
                    SendSignals(-1);
                }
                return ligado;
            });
        }

        protected override void DisableTimer() => ligado = false;
    }

    class Aparelho : DeviceInfo
    {
        /// <summary>
        /// A fixed 1080×1920 screen at scale 3, where on a phone these come from the device's
        /// display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(Tela.Largura, Tela.Altura);
        public override double ScalingFactor => 3;
    }

    class Plataforma : IPlatformServices
    {
        readonly Laco laco;

        public Plataforma(Laco laco) => this.laco = laco;

        public bool IsInvokeRequired => Thread.CurrentThread != laco.Principal;
        /// <summary>
        /// Always Light here; on a device this follows the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => laco.Post(_ => action(), null);
        public Ticker CreateTicker() => new Relogio(laco);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Throws here, so images from a URI never load; on Android this downloads the stream.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        /// <summary>
        /// Throws here, where on Android it returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Only prints the address; on a phone it opens the browser or another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[navegador] " + uri);
        public void QuitApplication() => Environment.Exit(0);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => laco.Agendar(interval, callback);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 14;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        /// <summary>
        /// What a renderer would measure: text wraps at the width given, a line is 1.2 font sizes
        /// high, a letter half a font size wide.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var largura = double.IsInfinity(widthConstraint) ? Tela.Largura : widthConstraint;
            switch (view)
            {
                case Label label:
                    var paragrafos = Tela.TextoDe(label).Split('\n');
                    var letra = label.FontSize / 2;
                    var porLinha = Math.Max(1, (int)(largura / letra));
                    var linhas = paragrafos.Sum(l => Math.Max(1, (l.Length + porLinha - 1) / porLinha));
                    var maior = paragrafos.Max(l => l.Length);
                    return new SizeRequest(new Size(Math.Min(largura, maior * letra), linhas * label.FontSize * 1.2));
                case Button botao:
                    return new SizeRequest(new Size(Math.Min(largura, 24 + (botao.Text ?? "").Length * 8), 40));
                case Editor _:
                    return new SizeRequest(new Size(largura, 80));
                case AdMobView _:
                    return new SizeRequest(new Size(320, 50));
                default:
                    return new SizeRequest(new Size(Math.Min(largura, 40), 40));
            }
        }
    }

    class Recursos : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so Device.Styles keys such as TitleStyle resolve to nothing; on
        /// Android they map to the platform's text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class Toast : IToast
    {
        public void Show(string mensagem) => Console.WriteLine("[toast] " + mensagem);
    }

    class CaminhoBanco : ICaminhoBanco
    {
        readonly string pasta;

        public CaminhoBanco(string pasta) => this.pasta = pasta;

        public string GetCaminho(string nomeArquivo) => Path.Combine(pasta, nomeArquivo);
    }

    /// <summary>
    /// The microphone: sends what `say` queued on "STT", then "Final".
    /// </summary>
    class Microfone : ISpeechToText
    {
        public readonly Queue<string> Ouvido = new Queue<string>();

        public void StartSpeechToText()
        {
            var texto = Ouvido.Count > 0 ? Ouvido.Dequeue() : string.Empty;
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send<ISpeechToText, string>(this, "STT", texto);
                MessagingCenter.Send<ISpeechToText>(this, "Final");
            });
        }
    }

    /// <summary>
    /// The speaker: prints the sound and reports it finished.
    /// </summary>
    class AltoFalante : IAudioPlayerService
    {
        public Action OnFinishedPlaying { get; set; }

        public void Play(string arquivo)
        {
            Console.WriteLine("[som] " + arquivo);
            OnFinishedPlaying?.Invoke();
        }
    }
}
