namespace norvinia.Exceptions
{
    /// <summary>
    /// An error the server answered, carrying the server's message.
    /// </summary>
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message) { }
    }
}
