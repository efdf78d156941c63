// The host's part (stands in for the phone running the app): the console program. Loads the app's assembly (with the
// app's folder as the installed package: its Resources/ and manifest), starts it and reads commands from stdin.
// Usage: Device [path/to/App.dll]   (default: Elnono.MobileAzureManager.Droid's build output beside this repository's stubs/)
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;

namespace Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            var app = Path.GetFullPath(args.Length > 0 ? args[0] : DefaultApp());
            if (!File.Exists(app))
            {
                Console.Error.WriteLine("device: no app at " + app + " (build it first)");
                return 2;
            }
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Path.GetDirectoryName(app) + Path.DirectorySeparatorChar);
            AssemblyLoadContext.Default.Resolving += (context, name) => Resolve(context, name, app);
            // The app's own folders that .NET maps to the working directory (the log files) live on the phone.
            var origin = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Android.Runtime.AndroidHost.DataFolder).FullName);
            var phone = new Phone();
            phone.Start(AssemblyLoadContext.Default.LoadFromAssemblyPath(app));
            Console.Write(phone.Screen());
            bool script = Console.IsInputRedirected;
            while (!phone.IsClosed)
            {
                if (!script) Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null || line.Trim() == "quit") break;
                if (script) Console.WriteLine("> " + line);
                if (line.StartsWith("open ")) line = "open " + Path.GetFullPath(line.Substring(5).Trim(), origin);
                Console.Write(phone.Run(line));
            }
            try { phone.Stop(); }
            catch (Exception e) { Console.Error.WriteLine("device: stopping the app failed: " + e.Message); }
            return 0;
        }

        // <repo>/stubs/Device/bin/<config>/<tfm>/ -> <repo>/Elnono.MobileAzureManager.Droid/bin/<config>/<tfm>/Elnono.MobileAzureManager.Droid.dll
        static string DefaultApp()
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var repo = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(repo, "Elnono.MobileAzureManager.Droid", "bin", bin.Parent.Name, bin.Name, "Elnono.MobileAzureManager.Droid.dll");
        }

        // The app's own libraries lie beside it; its NuGet packages are found through its .deps.json in the package cache.
        static Assembly Resolve(AssemblyLoadContext context, AssemblyName name, string app)
        {
            var file = name.Name + ".dll";
            var path = Path.Combine(Path.GetDirectoryName(app), file);
            if (!File.Exists(path)) path = FromDeps(Path.ChangeExtension(app, ".deps.json"), file);
            return path == null ? null : context.LoadFromAssemblyPath(path);
        }

        static string FromDeps(string deps, string file)
        {
            if (!File.Exists(deps)) return null;
            var packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES") is { Length: > 0 } p ? p
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            using var doc = JsonDocument.Parse(File.ReadAllText(deps));
            var libraries = doc.RootElement.GetProperty("libraries");
            foreach (var target in doc.RootElement.GetProperty("targets").EnumerateObject())
                foreach (var lib in target.Value.EnumerateObject())
                    if (lib.Value.TryGetProperty("runtime", out var runtime))
                        foreach (var asset in runtime.EnumerateObject())
                            if (string.Equals(Path.GetFileName(asset.Name), file, StringComparison.OrdinalIgnoreCase)
                                && libraries.TryGetProperty(lib.Name, out var info) && info.TryGetProperty("path", out var dir)
                                && File.Exists(Path.Combine(packages, dir.GetString(), asset.Name)))
                                return Path.Combine(packages, dir.GetString(), asset.Name);
            return null;
        }
    }
}
