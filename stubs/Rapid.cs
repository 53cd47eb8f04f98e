// Stand-in for the controller SDK's RAPID domain: the tasks are the folders RAPID/<task> of the
// controller's folder, and each *.mod file in them is one module, read as RAPID source.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    [Flags]
    public enum SymbolTypes
    {
        Constant = 1,
        Variable = 2,
        Persistent = 4,
        Parameter = 8
    }

    public enum SymbolSearchMethod
    {
        Block,
        Scope
    }

    public class RapidSymbolSearchProperties
    {
        public RapidSymbolSearchProperties()
        {
        }

        public RapidSymbolSearchProperties(SymbolSearchMethod searchMethod, SymbolTypes types)
        {
            SearchMethod = searchMethod;
            Types = types;
        }

        public bool Recursive { get; set; }

        public SymbolSearchMethod SearchMethod { get; set; }

        public SymbolTypes Types { get; set; }

        public bool InUse { get; set; }

        public bool LocalSymbols { get; set; }

        public bool GlobalSymbols { get; set; }
    }

    public class RapidModuleNotFoundException : Exception
    {
        public RapidModuleNotFoundException(string name) : base("RAPID module not found: " + name)
        {
        }
    }

    public interface IRapidSymbol
    {
        string Name { get; }

        RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name);
    }

    public class BlockUrl
    {
        private readonly string _url;

        internal BlockUrl(string url)
        {
            _url = url;
        }

        public string LastPartAsName => _url.Substring(_url.LastIndexOf('/') + 1);
    }

    /// <summary>
    /// A declared data or parameter; it holds no symbols of its own.
    /// </summary>
    public class RapidSymbol : IRapidSymbol
    {
        private readonly string _dataType;
        private readonly SymbolTypes _kind;
        private readonly bool _local;
        private readonly int[] _dimensions;

        internal RapidSymbol(string name, string dataType, SymbolTypes kind, bool local, int[] dimensions)
        {
            Name = name;
            _dataType = dataType;
            _kind = kind;
            _local = local;
            _dimensions = dimensions;
        }

        public string Name { get; }

        public BlockUrl TypeBlockUrl => new BlockUrl("RAPID/" + _dataType);

        public int[] GetArrayDimensions() => (int[]) _dimensions.Clone();

        public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name) => new RapidSymbol[0];

        /// <summary>
        /// Keeps the symbols whose kind is in Types; when LocalSymbols or GlobalSymbols is set,
        /// LOCAL symbols need LocalSymbols and the others GlobalSymbols; a non-empty dataType or
        /// name must equal the symbol's.
        /// </summary>
        internal static RapidSymbol[] Search(IEnumerable<RapidSymbol> symbols, RapidSymbolSearchProperties properties, string dataType, string name) =>
            symbols.Where(symbol => (properties.Types & symbol._kind) != 0
                                    && (!(properties.LocalSymbols || properties.GlobalSymbols) || (symbol._local ? properties.LocalSymbols : properties.GlobalSymbols))
                                    && (string.IsNullOrEmpty(dataType) || symbol._dataType == dataType)
                                    && (string.IsNullOrEmpty(name) || symbol.Name == name)).ToArray();
    }

    public class Rapid
    {
        private readonly string _folder;

        internal Rapid(string folder)
        {
            _folder = folder;
        }

        public Task[] GetTasks() => Directory.GetDirectories(Path.Combine(_folder, "RAPID"))
            .OrderBy(folder => folder, StringComparer.Ordinal).Select(folder => new Task(folder)).ToArray();

        /// <summary>
        /// Throws when the task, the module or the data is missing.
        /// </summary>
        public RapidSymbol GetRapidData(string taskName, string moduleName, string dataName) =>
            GetTasks().First(task => task.Name == taskName).GetModules().First(module => module.Name == moduleName)
                .SearchRapidSymbol(new RapidSymbolSearchProperties(SymbolSearchMethod.Block, SymbolTypes.Constant | SymbolTypes.Variable | SymbolTypes.Persistent), null, dataName)
                .First();
    }

    public class Task : SDKControllerBoundBase, IRapidSymbol
    {
        private readonly string _folder;

        internal Task(string folder) : base(Path.GetFileName(folder))
        {
            _folder = folder;
        }

        private IEnumerable<string> ModuleFiles() => Directory.GetFiles(_folder, "*.mod").OrderBy(file => file, StringComparer.Ordinal);

        public Module[] GetModules() => ModuleFiles().Select(file => new Module(file)).ToArray();

        /// <summary>
        /// A Block or Scope search gives the module-level data of all the task's modules.
        /// </summary>
        public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name) =>
            RapidSymbol.Search(ModuleFiles().SelectMany(file => RapidSource.Read(file).Data), properties, dataType, name);
    }

    public class Module : SDKControllerBoundBase, IRapidSymbol
    {
        private readonly string _file;

        internal Module(string file) : base(RapidSource.Read(file).Name)
        {
            _file = file;
        }

        public Routine[] GetRoutines() => RapidSource.Read(_file).Routines.Select(routine => new Routine(_file, routine.Name)).ToArray();

        public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name) =>
            RapidSymbol.Search(RapidSource.Read(_file).Data, properties, dataType, name);
    }

    public class Routine : SDKControllerBoundBase, IRapidSymbol
    {
        private readonly string _file;

        internal Routine(string file, string name) : base(name)
        {
            _file = file;
        }

        /// <summary>
        /// A Block search gives the routine's parameters.
        /// </summary>
        public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name) =>
            RapidSymbol.Search(RapidSource.Read(_file).Routines.First(routine => routine.Name == Name).Parameters, properties, dataType, name);
    }

    /// <summary>
    /// One module file: its name, its module-level data declarations and its routine heads with
    /// their parameters. Data declared inside a routine is not module data.
    /// </summary>
    internal class RapidSource
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase;
        private static readonly Regex ModuleHead = new Regex(@"^MODULE\s+(\w+)", Options);
        private static readonly Regex RoutineHead = new Regex(@"^(?:LOCAL\s+)?(?:PROC|TRAP|FUNC\s+\w+)\s+(\w+)\s*(?:\((.*)\))?", Options);
        private static readonly Regex RoutineEnd = new Regex(@"^END(?:PROC|TRAP|FUNC)\b", Options);
        private static readonly Regex Declaration = new Regex(@"^(?:(LOCAL|TASK)\s+)?(CONST|PERS|VAR)\s+(\w+)\s+(\w+)\s*(?:\{([^}]*)\})?", Options);
        private static readonly Regex Parameter = new Regex(@"^\\?(?:(?:INOUT|VAR|PERS)\s+)?(\w+)\s+(\w+)\s*(?:\{([^}]*)\})?", Options);

        internal string Name;
        internal readonly List<RapidSymbol> Data = new List<RapidSymbol>();
        internal readonly List<(string Name, List<RapidSymbol> Parameters)> Routines = new List<(string, List<RapidSymbol>)>();

        internal static RapidSource Read(string file)
        {
            RapidSource source = new RapidSource();
            bool inRoutine = false;
            foreach (string raw in System.IO.File.ReadAllLines(file))
            {
                string line = raw.Split('!')[0].Trim();
                Match match;
                if ((match = ModuleHead.Match(line)).Success)
                {
                    source.Name = match.Groups[1].Value;
                }
                else if ((match = RoutineHead.Match(line)).Success)
                {
                    inRoutine = true;
                    source.Routines.Add((match.Groups[1].Value, match.Groups[2].Value.Split(',', '|')
                        .Select(parameter => Parameter.Match(parameter.Trim())).Where(parameter => parameter.Success)
                        .Select(parameter => new RapidSymbol(parameter.Groups[2].Value, parameter.Groups[1].Value, SymbolTypes.Parameter, false, Dimensions(parameter.Groups[3])))
                        .ToList()));
                }
                else if (RoutineEnd.IsMatch(line))
                {
                    inRoutine = false;
                }
                else if (!inRoutine && (match = Declaration.Match(line)).Success)
                {
                    string kind = match.Groups[2].Value.ToUpperInvariant();
                    source.Data.Add(new RapidSymbol(match.Groups[4].Value, match.Groups[3].Value,
                        kind == "CONST" ? SymbolTypes.Constant : kind == "PERS" ? SymbolTypes.Persistent : SymbolTypes.Variable,
                        match.Groups[1].Value.Equals("LOCAL", StringComparison.OrdinalIgnoreCase), Dimensions(match.Groups[5])));
                }
            }
            return source;
        }

        /// <summary>
        /// The declared dimensions, "{2,3}"; an open dimension, "{*}", reads as 0.
        /// </summary>
        private static int[] Dimensions(Group group) => group.Success
            ? group.Value.Split(',').Select(dimension => int.TryParse(dimension.Trim(), out int size) ? size : 0).ToArray()
            : new int[0];
    }
}
