namespace Elnono.AppFactory.Framework.Core.Http
{
    /// <summary>
    /// Holds username and password for web authentication
    /// </summary>
    public class WebCredentials
    {

        /// <summary>
        /// Username for authentication
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password for authentication
        /// </summary>
        public string Password { get; set; }

    }
}
