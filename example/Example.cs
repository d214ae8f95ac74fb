/*
 * Creates a link file from three command-line arguments, then disposes it.
 */
#:project ../src/ShellLinkFile.csproj
using var link = new Sage.UI.WindowsAPI.ShellLinkFile();
link.Create(args[0], args[1], args[2]);
