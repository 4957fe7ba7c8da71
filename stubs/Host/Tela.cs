// Stand-in for the phone's screen and finger: lays the shown page out, sends the page events a
// renderer sends, prints what is visible and carries out the host's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Repertorio;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    class Tela
    {
        public const double Largura = 360, Altura = 640;

        static readonly PropertyInfo plataformaLigada = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo nomesDoEscopo = typeof(NameScope).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance);

        readonly Application app;
        readonly Microfone microfone;
        readonly List<AlertArguments> alertas = new List<AlertArguments>();
        readonly HashSet<ScrollView> rolagens = new HashSet<ScrollView>();
        Page mostrada;

        public Tela(Application app, Microfone microfone)
        {
            this.app = app;
            this.microfone = microfone;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (pagina, alerta) => alertas.Add(alerta));
        }

        PopupPage Popup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        MasterMenu Menu => (MasterMenu)((MasterDetailPage)app.MainPage).Master;

        Page Raiz => app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

        static Page Folha(Page pagina)
        {
            switch (pagina)
            {
                case MasterDetailPage md: return Folha(md.Detail);
                case IPageContainer<Page> container when container.CurrentPage != null: return Folha(container.CurrentPage);
                default: return pagina;
            }
        }

        /// <summary>
        /// What a renderer does after each change: turns the platform on for every view, sends
        /// Appearing and Disappearing when the shown page changes, and lays it out at a phone's size.
        /// </summary>
        public void Atualizar()
        {
            Ligar(app.MainPage);
            foreach (var modal in app.MainPage.Navigation.ModalStack)
            {
                Ligar(modal);
            }
            var folha = Folha(Raiz);
            // Only the innermost shown page gets Appearing and Disappearing here; on a device the
            // pages holding it, such as a tabbed or master-detail page, get them as well.
            if (folha != mostrada)
            {
                mostrada?.SendDisappearing();
                mostrada = folha;
                folha.SendAppearing();
            }
            // The innermost page is given the whole 360×640 itself, so no room is taken for a
            // navigation bar, tabs or the status bar as it would be on a phone.
            folha.Layout(new Rectangle(0, 0, Largura, Altura));
            folha.ForceLayout();
        }

        void Ligar(Element elemento)
        {
            if (elemento is VisualElement visual && !(bool)plataformaLigada.GetValue(visual))
            {
                plataformaLigada.SetValue(visual, true);
            }
            if (elemento is ScrollView rolagem && rolagens.Add(rolagem))
            {
                // Jumps straight to the asked position, with only Y clamped to the content, and
                // with no animation whatever ShouldAnimate says; it then sends ScrollFinished as a
                // renderer would.
                rolagem.ScrollToRequested += (s, e) => Device.BeginInvokeOnMainThread(() =>
                {
                    var controle = (IScrollViewController)rolagem;
                    var maximo = Math.Max(0, rolagem.ContentSize.Height - rolagem.Height);
                    controle.SetScrolledPosition(e.ScrollX, Math.Clamp(e.ScrollY, 0, maximo));
                    controle.SendScrollFinished();
                });
            }
            foreach (var filho in Filhos(elemento))
            {
                Ligar(filho);
            }
        }

        static IEnumerable<Element> Filhos(Element elemento)
        {
            if (elemento is ListView lista)
            {
                return Linhas(lista).Select(c => c is ViewCell vc ? (Element)vc.View : c).Where(v => v != null);
            }
            if (elemento is MasterDetailPage md)
            {
                return new Element[] { md.Master, md.Detail };
            }
            return ((IElementController)elemento).LogicalChildren ?? (IEnumerable<Element>)Array.Empty<Element>();
        }

        static List<Cell> Linhas(ListView lista)
        {
            var itens = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
            return Enumerable.Range(0, itens.Count).Select(i => itens[i]).ToList();
        }

        // ---- what the screen shows ----

        public void Imprimir()
        {
            var s = new StringBuilder();
            var folha = Folha(Raiz);
            var titulo = string.IsNullOrEmpty(folha.Title) && folha.Parent is CarouselPage carrossel ? carrossel.Title : folha.Title;
            s.AppendLine("==== " + (string.IsNullOrEmpty(titulo) ? "(" + folha.GetType().Name + ")" : Limpar(titulo)));
            if (folha.Parent is TabbedPage || folha.Parent is CarouselPage)
            {
                var pai = (Page)folha.Parent;
                var paginas = ((IElementController)pai).LogicalChildren.OfType<Page>().ToList();
                s.AppendLine("abas: " + string.Join(" | ", paginas.Select((p, i) => $"{i} {Limpar(p.Title ?? "")}{(p == folha ? " *" : "")}")));
            }
            var itens = ItensDaBarra(folha).ToList();
            if (itens.Count > 0)
            {
                s.AppendLine("barra: " + string.Join(" | ", itens.Select(i => "[" + TextoDoItem(i) + "]")));
            }
            Escrever(s, folha, Nomes(folha), "");
            if (Popup != null)
            {
                s.AppendLine("popup: " + string.Join(" ", Visiveis(Popup).OfType<Label>().Select(TextoDe)));
            }
            foreach (var alerta in alertas)
            {
                s.AppendLine($"alerta: {alerta.Title} | {alerta.Message} | {alerta.Accept} / {alerta.Cancel}");
            }
            Console.Write(s.ToString());
        }

        public void ImprimirMenu()
        {
            var linhas = Linhas(Menu.LV1);
            Console.WriteLine("menu: " + string.Join(" | ", linhas.Select((c, i) => $"{i} {Limpar(TextoDe(((ViewCell)c).View))}")));
        }

        void Escrever(StringBuilder s, Element elemento, Dictionary<object, string> nomes, string recuo)
        {
            if (elemento is VisualElement v && !v.IsVisible)
            {
                return;
            }
            var nome = nomes.TryGetValue(elemento, out var n) ? n : null;
            switch (elemento)
            {
                case Label label:
                    var texto = Limpar(TextoDe(label));
                    if (texto.Length > 0)
                    {
                        s.AppendLine(recuo + texto.Replace("\n", "\n" + recuo) + (label.FontSize != 14 ? $" (tamanho {label.FontSize})" : ""));
                    }
                    return;
                case Button botao:
                    s.AppendLine(recuo + "[" + string.Join(" ", new[] { nome, Limpar(botao.Text ?? "") }.Where(x => !string.IsNullOrEmpty(x))) + "]" + (botao.IsEnabled ? "" : " (desativado)"));
                    return;
                case InputView entrada:
                    var vermelha = entrada.PlaceholderColor == Color.Red ? " vermelho" : "";
                    s.AppendLine(recuo + $"<{nome}: " + (string.IsNullOrEmpty(entrada.Text) ? $"({entrada.Placeholder}{vermelha})" : entrada.Text) + ">");
                    return;
                case Slider deslizante:
                    s.AppendLine(recuo + $"<{nome} = {deslizante.Value:0.#}>");
                    return;
                case ScrollView rolagem when rolagem.ScrollY > 0:
                    s.AppendLine(recuo + $"(rolagem {rolagem.ScrollY:0} de {rolagem.ContentSize.Height:0})");
                    break;
                case ListView lista:
                    var linhas = Linhas(lista);
                    for (int i = 0; i < linhas.Count; i++)
                    {
                        s.AppendLine(recuo + "linha " + i + ":");
                        if (linhas[i] is ViewCell vc && vc.View != null)
                        {
                            Escrever(s, vc.View, Nomes(vc), recuo + "  ");
                        }
                    }
                    return;
            }
            foreach (var filho in Filhos(elemento))
            {
                Escrever(s, filho, nomes, recuo);
            }
        }

        public static string TextoDe(Element elemento)
        {
            switch (elemento)
            {
                case Label label:
                    return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(x => x.Text)) : label.Text ?? "";
                case Button botao:
                    return botao.Text ?? "";
                case Layout layout:
                    return string.Join(" ", ((IElementController)layout).LogicalChildren.Select(TextoDe).Where(t => t.Length > 0));
                default:
                    return "";
            }
        }

        /// <summary>
        /// Drops the icon font's glyphs (private use area), which mean nothing as text.
        /// </summary>
        static string Limpar(string texto) => new string(texto.Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).Trim();

        static Dictionary<object, string> Nomes(Element raiz)
        {
            var escopo = NameScope.GetNameScope(raiz) as NameScope;
            return escopo == null ? new Dictionary<object, string>() : new Dictionary<object, string>((Dictionary<object, string>)nomesDoEscopo.GetValue(escopo));
        }

        static IEnumerable<ToolbarItem> ItensDaBarra(Page folha)
        {
            for (Element p = folha; p is Page pagina; p = p.Parent)
            {
                foreach (var item in pagina.ToolbarItems)
                {
                    yield return item;
                }
            }
        }

        static string TextoDoItem(ToolbarItem item) => string.IsNullOrEmpty(item.Text) ? item.Name : item.Text;

        static IEnumerable<Element> Visiveis(Element raiz)
        {
            if (raiz is VisualElement v && !v.IsVisible)
            {
                yield break;
            }
            yield return raiz;
            if (raiz is ListView)
            {
                yield break;
            }
            foreach (var filho in Filhos(raiz))
            {
                foreach (var e in Visiveis(filho))
                {
                    yield return e;
                }
            }
        }

        // ---- what a finger does ----

        /// <summary>
        /// The views a user can reach, with their names: the top popup, else the page shown,
        /// else the side menu.
        /// </summary>
        IEnumerable<(Element, string)> Alcance(int? linha)
        {
            if (Popup != null)
            {
                return Procurar(Popup, linha);
            }
            var folha = Folha(Raiz);
            var naPagina = Procurar(folha, linha).Concat(ItensDaBarra(folha).Select(i => ((Element)i, (string)null)));
            return Raiz == app.MainPage ? naPagina.Concat(Procurar(Menu, linha)) : naPagina;
        }

        static IEnumerable<(Element, string)> Procurar(Page pagina, int? linha)
        {
            var nomes = Nomes(pagina);
            foreach (var e in Visiveis(pagina))
            {
                if (e is ListView lista)
                {
                    if (linha == null)
                    {
                        yield return (e, nomes.TryGetValue(e, out var nl) ? nl : null);
                    }
                    var linhas = Linhas(lista);
                    for (int i = 0; i < linhas.Count; i++)
                    {
                        if ((linha == null || linha == i) && linhas[i] is ViewCell vc && vc.View != null)
                        {
                            var nomesDaLinha = Nomes(vc);
                            foreach (var x in Visiveis(vc.View))
                            {
                                yield return (x, nomesDaLinha.TryGetValue(x, out var n) ? n : null);
                            }
                        }
                    }
                }
                else if (linha == null)
                {
                    yield return (e, nomes.TryGetValue(e, out var n) ? n : null);
                }
            }
        }

        Element Achar(string nome, int? linha)
        {
            var alcance = Alcance(linha).ToList();
            var achado = alcance.FirstOrDefault(x => x.Item2 == nome).Item1
                ?? alcance.FirstOrDefault(x => x.Item2 == null && !(x.Item1 is Layout) && Limpar(x.Item1 is ToolbarItem t ? TextoDoItem(t) : TextoDe(x.Item1)).StartsWith(nome)).Item1;
            if (achado == null)
            {
                throw new InvalidOperationException($"'{nome}' não está na tela");
            }
            return achado;
        }

        ListView Lista() => (ListView)Alcance(null).Select(x => x.Item1).FirstOrDefault(e => e is ListView)
            ?? throw new InvalidOperationException("não há lista na tela");

        public void Executar(string linha)
        {
            var partes = linha.Trim().Split(' ', 2);
            var resto = partes.Length > 1 ? partes[1] : "";
            string[] Args(int n) => resto.Split(' ', n, StringSplitOptions.RemoveEmptyEntries);
            switch (partes[0])
            {
                case "menu":
                    Tocar(Menu.LV1, int.Parse(resto));
                    break;
                case "tap":
                    var fim = resto.LastIndexOf(' ');
                    int naLinha = 0;
                    var temLinha = fim > 0 && int.TryParse(resto.Substring(fim + 1), out naLinha);
                    Tap(temLinha ? Achar(resto.Substring(0, fim), naLinha) : Achar(resto, null));
                    break;
                case "row":
                    Tocar(Lista(), int.Parse(resto));
                    break;
                case "type":
                    // The text is set in one step, so TextChanged is raised once, and none of the
                    // Focused or Unfocused events that typing on a device would bring are raised.
                    var t = Args(2);
                    ((InputView)Achar(t[0], null)).Text = t.Length > 1 ? t[1] : "";
                    break;
                case "enter":
                    var alvo = Achar(resto, null);
                    if (alvo is Entry en) en.SendCompleted();
                    else ((Editor)alvo).SendCompleted();
                    break;
                case "slide":
                    var d = Args(2);
                    var slider = (Slider)Achar(d[0], null);
                    ((ISliderController)slider).SendDragStarted();
                    // The value jumps straight to the target between DragStarted and
                    // DragCompleted, with none of the values in between that a finger's drag would
                    // give.
                    slider.Value = double.Parse(d[1], System.Globalization.CultureInfo.InvariantCulture);
                    ((ISliderController)slider).SendDragCompleted();
                    break;
                case "move":
                    var m = Args(2).Select(int.Parse).ToArray();
                    var lista = Lista();
                    if (lista is DraggableListView arrastavel && arrastavel.Isdragable)
                    {
                        var fonte = lista.ItemsSource;
                        fonte.GetType().GetMethod("Move", new[] { typeof(int), typeof(int) }).Invoke(fonte, new object[] { m[0], m[1] });
                    }
                    break;
                case "tab":
                    var folha = Folha(Raiz);
                    var pai = (Page)folha.Parent;
                    var filhas = ((IElementController)pai).LogicalChildren.OfType<Page>().ToList();
                    pai.GetType().GetProperty("CurrentPage").SetValue(pai, filhas[int.Parse(resto)]);
                    break;
                case "say":
                    microfone.Ouvido.Enqueue(resto);
                    break;
                case "clip":
                    Xamarin.Essentials.Clipboard.SetTextAsync(resto);
                    break;
                case "yes":
                case "no":
                    // Only a yes or no command answers an alert, and it takes the newest first;
                    // the others stay listed and keep being printed until answered.
                    var alerta = alertas.Last();
                    alertas.Remove(alerta);
                    alerta.SetResult(partes[0] == "yes");
                    break;
                case "back":
                    Voltar();
                    break;
                case "wait":
                    break;
                default:
                    throw new InvalidOperationException("comando desconhecido: " + partes[0]);
            }
        }

        static void Tocar(ListView lista, int linha)
        {
            lista.NotifyRowTapped(linha, Linhas(lista)[linha]);
        }

        static void Tap(Element alvo)
        {
            switch (alvo)
            {
                case Button botao:
                    if (botao.IsEnabled)
                    {
                        ((IButtonController)botao).SendClicked();
                    }
                    return;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    return;
            }
            for (var e = alvo; e != null; e = e.Parent)
            {
                var toque = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (toque != null)
                {
                    // The first tap recognizer found up the parent chain fires once, whatever its
                    // NumberOfTapsRequired, while a device would need that many taps.
                    toque.SendTapped((View)e);
                    return;
                }
            }
            throw new InvalidOperationException("nada acontece ao tocar aí");
        }

        void Voltar()
        {
            if (Popup != null)
            {
                PopupNavigation.Instance.PopAllAsync();
                return;
            }
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    app.MainPage.Navigation.PopModalAsync();
                }
                return;
            }
            app.MainPage.SendBackButtonPressed();
        }
    }
}
