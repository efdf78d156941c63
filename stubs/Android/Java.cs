// Stand-in for Mono.Android: the Java.*, Javax.* and Org.Apache.Http.* bindings, written as plain .NET code.
// Keys of the "AndroidKeyStore" are real RSA keys kept in the device data folder (see Android.Runtime.AndroidHost).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        internal object Value;
        public Object() { }
        /// <summary>
        /// The JNI reference and ownership arguments are ignored in this stub, and Handle always
        /// gives IntPtr.Zero, unlike Mono.Android, where both belong to a live Java peer.
        /// </summary>
        protected Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public override string ToString() => Value != null ? Value.ToString() : base.ToString();
        static Object Box(object v) => new Object { Value = v };
        public static implicit operator Object(string v) => v == null ? null : Box(v);
        public static implicit operator Object(long v) => Box(v);
        public static implicit operator Object(int v) => Box(v);
        public static implicit operator Object(bool v) => Box(v);
        public static implicit operator Object(double v) => Box(v);
        public static explicit operator string(Object o) => o?.ToString();
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message, System.Exception inner = null) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message, System.Exception inner = null) : base(message, inner) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message, System.Exception inner = null) : base(message, inner) { }
    }

    public sealed class StringBuilder : Object
    {
        readonly System.Text.StringBuilder _sb;
        public StringBuilder(string s) { _sb = new System.Text.StringBuilder(s); }
        public StringBuilder Append(string s) { _sb.Append(s); return this; }
        public override string ToString() => _sb.ToString();
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public static readonly string Separator = System.IO.Path.DirectorySeparatorChar.ToString();
        public File(string path) { Path = path; }
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }
        public File(File parent, string child) : this(parent.Path, child) { }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        /// <summary>
        /// Same as AbsolutePath in this stub, while Java's getCanonicalPath also resolves symbolic
        /// links, so the two can differ there.
        /// </summary>
        public string CanonicalPath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/', '\\'));
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool IsDirectory => Directory.Exists(Path);
        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;
        public bool Mkdirs() { if (Directory.Exists(Path)) return false; Directory.CreateDirectory(Path); return true; }
        public bool Delete()
        {
            // A non-empty directory makes Directory.Delete throw IOException in this stub, while
            // Java's File.delete returns false for it.
            if (System.IO.File.Exists(Path)) System.IO.File.Delete(Path);
            else if (Directory.Exists(Path)) Directory.Delete(Path);
            else return false;
            return true;
        }

        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!System.IO.File.Exists(Path)) return false;
            if (OperatingSystem.IsWindows()) return true;
            const UnixFileMode others = UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            var mode = System.IO.File.GetUnixFileMode(Path);
            mode = readable ? (mode | UnixFileMode.UserRead | (ownerOnly ? 0 : others)) : (mode & ~(UnixFileMode.UserRead | others));
            System.IO.File.SetUnixFileMode(Path, mode);
            return true;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public enum CalendarField { Year = 1, Month = 2, DayOfMonth = 5, Hour = 10, Minute = 12, Second = 13 }

    public class Date : Java.Lang.Object
    {
        public Date() : this(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) { }
        public Date(long milliseconds) { Time = milliseconds; }
        public long Time { get; }
        internal DateTimeOffset ToOffset() => DateTimeOffset.FromUnixTimeMilliseconds(Time);
    }

    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default => new TimeZone { Info = TimeZoneInfo.Local };
        internal TimeZoneInfo Info;
        public string ID => Info.Id;
    }

    public class Calendar : Java.Lang.Object
    {
        DateTimeOffset _t;
        public static Calendar GetInstance(TimeZone zone) =>
            new Calendar { _t = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, (zone ?? TimeZone.Default).Info) };
        public void Add(CalendarField field, int amount)
        {
            // Any field other than the five named ones adds seconds in this stub, whereas Java's
            // Calendar.add honours fields such as WEEK_OF_YEAR or MILLISECOND.
            _t = field switch
            {
                CalendarField.Year => _t.AddYears(amount),
                CalendarField.Month => _t.AddMonths(amount),
                CalendarField.DayOfMonth => _t.AddDays(amount),
                CalendarField.Hour => _t.AddHours(amount),
                CalendarField.Minute => _t.AddMinutes(amount),
                _ => _t.AddSeconds(amount)
            };
        }
        public Date Time => new Date(_t.ToUnixTimeMilliseconds());
    }

    public class Locale : Java.Lang.Object
    {
        public static Locale Default => new Locale { Language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName };
        public string Language { get; private set; }
        /// <summary>
        /// Only the language code, such as "en", in this stub, while Java's Locale.toString also
        /// appends the country, as in "en_US".
        /// </summary>
        public override string ToString() => Language;
    }
}

namespace Java.Math
{
    public class BigInteger : Java.Lang.Object
    {
        public static BigInteger One => new BigInteger("1");
        internal readonly System.Numerics.BigInteger Number;
        public BigInteger(string value) { Number = System.Numerics.BigInteger.Parse(value); }
        public override string ToString() => Number.ToString();
    }
}

namespace Javax.Security.Auth.X500
{
    public sealed class X500Principal : Java.Lang.Object
    {
        public X500Principal(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec { }
}

namespace Java.Security.Cert
{
    public class Certificate : Java.Lang.Object
    {
        internal readonly X509Certificate2 X509;
        internal Certificate(X509Certificate2 cert) { X509 = cert; }
        public Java.Security.IPublicKey PublicKey => new Java.Security.RsaKey(X509.GetRSAPublicKey(), false);
        public byte[] GetEncoded() => X509.RawData;
    }
}

namespace Java.Security
{
    public interface IKey { string Algorithm { get; } }
    public interface IPublicKey : IKey { }
    public interface IPrivateKey : IKey { }

    internal sealed class RsaKey : Java.Lang.Object, IPublicKey, IPrivateKey
    {
        internal readonly RSA Rsa;
        internal readonly bool IsPrivate;
        internal RsaKey(RSA rsa, bool isPrivate) { Rsa = rsa; IsPrivate = isPrivate; }
        public string Algorithm => "RSA";
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }

    public sealed class KeyPair : Java.Lang.Object
    {
        internal KeyPair(IPublicKey pub, IPrivateKey priv) { Public = pub; Private = priv; }
        public IPublicKey Public { get; }
        public IPrivateKey Private { get; }
    }

    // The "AndroidKeyStore": one entry per alias, kept as <alias>.key (PKCS#8) and <alias>.cer (DER) under
    // <device data>/keystore.
    public class KeyStore : Java.Lang.Object
    {
        public interface IEntry { }
        public interface ILoadStoreParameter { }
        public interface IProtectionParameter { }

        public sealed class PrivateKeyEntry : Java.Lang.Object, IEntry
        {
            internal PrivateKeyEntry(IPrivateKey key, Cert.Certificate cert) { PrivateKey = key; Certificate = cert; }
            public IPrivateKey PrivateKey { get; }
            public Cert.Certificate Certificate { get; }
        }

        internal static string Folder => Path.Combine(Android.Runtime.AndroidHost.DataFolder, "keystore");
        bool _loaded;

        public static KeyStore GetInstance(string type)
        {
            // Only "AndroidKeyStore" exists in this stub, while on Android KeyStore.getInstance
            // also provides types such as "BKS" and "PKCS12".
            if (type != "AndroidKeyStore") throw new GeneralSecurityException(type + " KeyStore not available");
            return new KeyStore();
        }

        public void Load(ILoadStoreParameter param) { _loaded = true; }

        /// <summary>
        /// This works before Load in this stub, while Java's containsAlias throws KeyStoreException
        /// on a keystore that was never loaded.
        /// </summary>
        public bool ContainsAlias(string alias) => File.Exists(KeyFile(alias));

        public IEntry GetEntry(string alias, IProtectionParameter protection)
        {
            if (!_loaded) throw new GeneralSecurityException("KeyStore not initialized");
            if (!ContainsAlias(alias) || !File.Exists(CertFile(alias))) return null;
            var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(File.ReadAllBytes(KeyFile(alias)), out _);
            var cert = X509CertificateLoader.LoadCertificate(File.ReadAllBytes(CertFile(alias)));
            return new PrivateKeyEntry(new RsaKey(rsa, true), new Cert.Certificate(cert));
        }

        public void DeleteEntry(string alias) { File.Delete(KeyFile(alias)); File.Delete(CertFile(alias)); }

        static string KeyFile(string alias) => Path.Combine(Folder, alias + ".key");
        static string CertFile(string alias) => Path.Combine(Folder, alias + ".cer");

        internal static void Store(string alias, RSA rsa, X509Certificate2 cert)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(KeyFile(alias), rsa.ExportPkcs8PrivateKey());
            File.WriteAllBytes(CertFile(alias), cert.RawData);
        }
    }

    public class KeyPairGenerator : Java.Lang.Object
    {
        Android.Security.KeyPairGeneratorSpec _spec;
        int _bits = 2048;
        string _provider;

        public static KeyPairGenerator GetInstance(string algorithm) => GetInstance(algorithm, null);
        public static KeyPairGenerator GetInstance(string algorithm, string provider)
        {
            if (!string.Equals(algorithm, "RSA", StringComparison.OrdinalIgnoreCase)) throw new GeneralSecurityException(algorithm + " KeyPairGenerator not available");
            // An unknown provider name is kept and only compared later in this stub, while Java's
            // getInstance throws NoSuchProviderException for a provider that is not installed.
            return new KeyPairGenerator { _provider = provider };
        }

        /// <summary>
        /// Any other spec type leaves _spec null with no error in this stub, while Java rejects an
        /// unsupported spec with InvalidAlgorithmParameterException.
        /// </summary>
        public void Initialize(Spec.IAlgorithmParameterSpec spec) { _spec = spec as Android.Security.KeyPairGeneratorSpec; }
        public void Initialize(int keySize) { _bits = keySize; }

        public KeyPair GenerateKeyPair()
        {
            var rsa = RSA.Create(_bits);
            if (_provider == "AndroidKeyStore")
            {
                if (_spec == null) throw new GeneralSecurityException("KeyPairGeneratorSpec required for AndroidKeyStore");
                var req = new CertificateRequest(new X500DistinguishedName(_spec.Subject.Name), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var serial = _spec.SerialNumber.Number.ToByteArray(isUnsigned: true, isBigEndian: true);
                using var signed = req.Create(req.SubjectName, X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1),
                    _spec.StartDate.ToOffset(), _spec.EndDate.ToOffset(), serial);
                KeyStore.Store(_spec.Alias, rsa, X509CertificateLoader.LoadCertificate(signed.RawData));
            }
            return new KeyPair(new RsaKey(rsa, false), new RsaKey(rsa, true));
        }
    }
}

namespace Javax.Crypto
{
    public enum CipherMode { Encrypt = 1, Decrypt = 2 }

    public class Cipher : Java.Lang.Object
    {
        readonly RSAEncryptionPadding _padding;
        Java.Security.RsaKey _key;
        CipherMode _mode;

        Cipher(RSAEncryptionPadding padding) { _padding = padding; }

        public static Cipher GetInstance(string transformation) => GetInstance(transformation, null);
        public static Cipher GetInstance(string transformation, string provider)
        {
            var parts = transformation.Split('/');
            if (!string.Equals(parts[0], "RSA", StringComparison.OrdinalIgnoreCase))
                throw new Java.Security.GeneralSecurityException("Cipher " + transformation + " not available");
            // "NoPadding" and any other padding name throw here, though Java's RSA cipher also
            // offers "RSA/ECB/NoPadding"; the middle mode part is never checked.
            var padding = (parts.Length > 2 ? parts[2] : "PKCS1Padding").ToUpperInvariant() switch
            {
                "PKCS1PADDING" => RSAEncryptionPadding.Pkcs1,
                "OAEPPADDING" or "OAEPWITHSHA-1ANDMGF1PADDING" => RSAEncryptionPadding.OaepSHA1,
                "OAEPWITHSHA-256ANDMGF1PADDING" => RSAEncryptionPadding.OaepSHA256,
                _ => throw new Java.Security.GeneralSecurityException("Padding " + parts[2] + " not available")
            };
            return new Cipher(padding);
        }

        public void Init(CipherMode mode, Java.Security.IKey key)
        {
            _key = key as Java.Security.RsaKey ?? throw new Java.Security.GeneralSecurityException("Unsupported key");
            if (mode == CipherMode.Decrypt && !_key.IsPrivate) throw new Java.Security.GeneralSecurityException("Decryption needs the private key");
            _mode = mode;
        }

        // Input block size as the RSA cipher reports it: the largest plaintext chunk when encrypting, one
        // modulus-sized block when decrypting.
        public int BlockSize
        {
            get
            {
                int k = _key.Rsa.KeySize / 8;
                if (_mode == CipherMode.Decrypt) return k;
                return _padding == RSAEncryptionPadding.Pkcs1 ? k - 11 : k - 2 * (_padding == RSAEncryptionPadding.OaepSHA256 ? 32 : 20) - 2;
            }
        }

        public byte[] DoFinal(byte[] input) => DoFinal(input, 0, input.Length);
        public byte[] DoFinal(byte[] input, int offset, int length)
        {
            var chunk = new byte[length];
            Buffer.BlockCopy(input, offset, chunk, 0, length);
            try
            {
                return _mode == CipherMode.Decrypt ? _key.Rsa.Decrypt(chunk, _padding) : _key.Rsa.Encrypt(chunk, _padding);
            }
            catch (CryptographicException e)
            {
                // Every CryptographicException becomes a plain GeneralSecurityException in this
                // stub, where Java throws specific subclasses such as BadPaddingException or
                // IllegalBlockSizeException.
                throw new Java.Security.GeneralSecurityException(e.Message);
            }
        }
    }
}

// Namespaces the project only imports.
namespace Org.Apache.Http { internal static class NamespaceMarker { } }
namespace Org.Apache.Http.Client { internal static class NamespaceMarker { } }
namespace Org.Apache.Http.Client.Methods { internal static class NamespaceMarker { } }
namespace Org.Apache.Http.Conn.Ssl { internal static class NamespaceMarker { } }
namespace Org.Apache.Http.Cookie { internal static class NamespaceMarker { } }
namespace Org.Apache.Http.Impl.Client { internal static class NamespaceMarker { } }
namespace Org.Apache.Http.Message { internal static class NamespaceMarker { } }
