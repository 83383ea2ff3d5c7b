// Stand-in for the Windows PowerShell 5 hosting types that PowerShellStandard.Library 5.1.1 does not
// carry: RunspaceConfiguration, RunspaceInvoke, Pipeline (with its error reader) and
// Runspace.CreatePipeline(). Only the members the program calls are here; each hands on to
// PowerShellStandard's PowerShell and InitialSessionState API, so on Windows the real cmdlets run.
using System;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// The default runspace set-up. RunspaceFactory.CreateRunspace takes it through the implicit
    /// conversion to the default InitialSessionState (the built-in snap-ins).
    /// </summary>
    public sealed class RunspaceConfiguration
    {
        private readonly InitialSessionState _state = InitialSessionState.CreateDefault();

        private RunspaceConfiguration() { }

        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }

        public static implicit operator InitialSessionState(RunspaceConfiguration configuration)
        {
            return configuration._state;
        }
    }

    /// <summary>
    /// A pipeline of commands run in one runspace, through a PowerShell instance bound to it.
    /// </summary>
    public sealed class Pipeline
    {
        private readonly PowerShell _ps;

        internal Pipeline(Runspace runspace)
        {
            _ps = PowerShell.Create();
            _ps.Runspace = runspace;
            Error = new PipelineReader<object>(() => _ps.Streams.Error.Count, i => new PSObject(_ps.Streams.Error[i]));
        }

        public CommandCollection Commands { get { return _ps.Commands.Commands; } }

        /// <summary>The error records the run wrote, each wrapped in a PSObject.</summary>
        public PipelineReader<object> Error { get; }

        public bool HadErrors { get { return _ps.HadErrors; } }

        public Collection<PSObject> Invoke()
        {
            return _ps.Invoke();
        }
    }

    /// <summary>Reads the objects a finished pipeline left in one of its streams, in order.</summary>
    public sealed class PipelineReader<T>
    {
        private readonly Func<int> _count;
        private readonly Func<int, T> _item;
        private int _next;

        internal PipelineReader(Func<int> count, Func<int, T> item)
        {
            _count = count;
            _item = item;
        }

        public bool EndOfPipeline { get { return _next >= _count(); } }

        /// <summary>The next object, or default(T) once every object has been read.</summary>
        public T Read()
        {
            return EndOfPipeline ? default(T) : _item(_next++);
        }
    }

    public static class RunspacePipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace)
        {
            return new Pipeline(runspace);
        }
    }
}

namespace System.Management.Automation
{
    using System.Management.Automation.Runspaces;

    /// <summary>Runs a script text in an open runspace.</summary>
    public sealed class RunspaceInvoke
    {
        private readonly Runspace _runspace;

        public RunspaceInvoke(Runspace runspace)
        {
            _runspace = runspace;
        }

        public Collection<PSObject> Invoke(string script)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                ps.Runspace = _runspace;
                ps.AddScript(script);
                return ps.Invoke();
            }
        }
    }
}
