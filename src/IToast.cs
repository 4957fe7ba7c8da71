namespace Repertorio
{
    /// <summary>
    /// Short message at the bottom of the screen; each platform registers its own in DependencyService.
    /// </summary>
    public interface IToast
    {
        void Show(string mensagem);
    }
}
