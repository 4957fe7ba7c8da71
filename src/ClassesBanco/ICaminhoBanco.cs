namespace Repertorio.ClassesBanco
{
    /// <summary>
    /// Gives the full path of a database file in the platform's data folder.
    /// </summary>
    public interface ICaminhoBanco
    {
        string GetCaminho(string nomeArquivo);
    }
}
