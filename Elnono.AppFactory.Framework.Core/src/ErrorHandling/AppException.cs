/*
 * Base exceptions that carry a message for the user and a failure description for logs.
 * UserMessage picks a custom message first, then a message set by the subclass, then a fixed
 * fallback text. The generic AppException<TFailure> stores a typed failure value and reports it as
 * text, and AuthenticationException maps each authentication failure to a resource message in its
 * constructor.
 */
using System;
using System.Globalization;
using Elnono.AppFactory.Framework.Core.Resources;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    public abstract class AppException : Exception
    {
        public string CustomMessage { get; protected set; }
        public string ExceptionMessage { get; protected set; }

        public virtual string UserMessage
        {
            // CustomMessage is checked with IsNullOrEmpty and ExceptionMessage with
            // IsNullOrWhiteSpace, so a whitespace-only CustomMessage is still returned while a
            // whitespace-only ExceptionMessage falls through.
            get
            {
                if (!string.IsNullOrEmpty(CustomMessage))
                {
                    return CustomMessage;
                }
                if (!string.IsNullOrWhiteSpace(ExceptionMessage))
                {
                    return ExceptionMessage;
                }

                Dalveno.Logger.LogWarning("Missing message for exception of type '{0}' with failure '{1}'.",
                    GetType().FullName, GetFailure());
                // Only the language part of the current culture counts: de-DE and de-AT both give
                // "de" and the German text; every other language gets the English text.
                var twoLetterIsoLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
                switch (twoLetterIsoLanguage)
                {
                    case "de":
                        return "Ein unerwarteter Fehler ist aufgetreten. Wir tun unser Bestes um die App schnellstmöglich zu aktualisieren.";
                }
                return "An unexpected error occured. We will do our very best to fix it in the next update.";
            }
        }

        public abstract string GetFailure();

        protected AppException(string customMessage = null)
        {
            CustomMessage = customMessage;
        }
    }

    public abstract class AppException<TFailure> : AppException
    {
        public TFailure Failure { get; private set; }

        /// <summary>
        /// Relies on TFailure.ToString, so an enum failure value is reported by its member name.
        /// </summary>
        public override string GetFailure()
        {
            return Failure.ToString();
        }

        /// <summary>
        /// Passes null to the base constructor and sets CustomMessage afterwards, which ends in the
        /// same state as passing it through.
        /// </summary>
        protected AppException(TFailure reason, string customMessage = null) : base(null)
        {
            Failure = reason;
            CustomMessage = customMessage;
        }
    }

    public class AuthenticationException : AppException<AuthenticationFailure>
    {
        public AuthenticationException(AuthenticationFailure reason, string customMessage = null)
            : base(reason, customMessage)
        {
            // The base constructor has already set Failure, so the switch can read it; values
            // outside the listed cases get UnknownError.
            switch (Failure)
            {
                case AuthenticationFailure.InsufficientRights:
                    ExceptionMessage = CoreErrorMessages.Authentication_InsufficientRights;
                    break;
                case AuthenticationFailure.MissingCredentials:
                    ExceptionMessage = CoreErrorMessages.Authentication_MissingCredentials;
                    break;
                case AuthenticationFailure.MissingProxyCredentials:
                    ExceptionMessage = CoreErrorMessages.Authentication_MissingProxyCredentials;
                    break;
                case AuthenticationFailure.ForbiddenRequest:
                    ExceptionMessage = CoreErrorMessages.Authentication_ForbiddenRequest;
                    break;
                case AuthenticationFailure.Unknown:
                    ExceptionMessage = CoreErrorMessages.Authentication_Unknown;
                    break;
                default:
                    ExceptionMessage = CoreErrorMessages.UnknownError;
                    break;
            }
        }
    }
}
