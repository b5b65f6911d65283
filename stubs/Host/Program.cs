// Stand-in for the CAD host: sets the drawing's coordinate system (CGEOCS) from the first argument, then
// runs the plug-in's command named by the second, found by its CommandMethod attribute. The command line
// is standard input and output.
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Linq;
using System.Reflection;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: Host COORDINATE-SYSTEM COMMAND");
    return 2;
}

Application.SetSystemVariable("CGEOCS", args[0]);

Type[] types;
try
{
    types = typeof(IxteNor.GeoidElevationCommands).Assembly.GetTypes();
}
catch (ReflectionTypeLoadException e)
{
    // Where WPF is missing, the plug-in's windows can't be loaded; its other types can.
    types = e.Types;
}

var command = types.Where(type => type != null)
    .SelectMany(type => type.GetMethods())
    .FirstOrDefault(method => method.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == args[1]);
if (command == null)
{
    Console.Error.WriteLine($"Unknown command: {args[1]}");
    return 1;
}

var instance = command.IsStatic ? null : Activator.CreateInstance(command.DeclaringType);
command.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, null, null);
return 0;
