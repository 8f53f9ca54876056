/*
 * Renders a solution as a console text tree, one line per project or binary reference, using
 * box-drawing characters, or ASCII when IsPlain is set. Each Process method pushes an indentation
 * prefix that its matching After method pops, so the calls must be paired around a node's
 * children. NextPosition must hold the node's position among its siblings before each Process
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Refix.Core.Options;
using Refix.Core.Properties;

namespace Refix.Core.Structure
{
  public class ConsoleVisualizationStructureVisitor : IPositionAwareStructureVisitor
  {
    /// <summary>
    /// Holds one indentation segment per open ancestor. It is null until Visit(Solution) creates
    /// it.
    /// </summary>
    private Stack<string> _prefixes;

    public bool IsPlain { get; set; }

    public bool ProjectParent { get; set; }

    public void ProcessSolution(Solution solution)
    {
      System.Console.WriteLine();
      if (!IsPlain)
      {
        System.Console.ForegroundColor = ConsoleColor.White;
      }
      System.Console.WriteLine(ResourceDispenser.GetString("VISUALIZE_SOLUTION"), Path.GetFileName(solution.FileName));
      if (!IsPlain)
      {
        System.Console.ForegroundColor = ConsoleColor.Gray;
      }
    }

    public void ProcessProject(Project project)
    {
      bool isLast = NextPosition == Position.Last;
      // The last child gets a corner and a blank continuation, and other children get a tee and a
      // vertical bar, so lines below a finished branch are not joined to it.
      string treeMarker = IsPlain ? isLast ? "\\--" : "+--" : isLast ? "└──" : "├──";
      string nextPrefix = IsPlain ? isLast ? "   " : "|  " : isLast ? "   " : "│  ";

      // A stack enumerates from the top, so Reverse puts the outermost prefix first. Pushing "│  "
      // and then "   " prints "│     " before the marker.
      System.Console.Write(string.Join("", _prefixes.Reverse().ToArray()) + treeMarker);

      if (!IsPlain)
      {
        System.Console.ForegroundColor = ConsoleColor.White;
      }
      WriteProjectName(project);
      if (!IsPlain)
      {
        System.Console.ForegroundColor = ConsoleColor.Gray;
      }

      _prefixes.Push(nextPrefix);
    }

    public void ProcessBinaryReference(BinaryReference binaryReference)
    {
      bool isLast = NextPosition == Position.Last;
      string treeMarker = IsPlain ? isLast ? "\\--" : "+--" : isLast ? "└──" : "├──";
      string nextPrefix = IsPlain ? isLast ? "   " : "|  " : isLast ? "   " : "│  ";

      System.Console.Write(string.Join("", _prefixes.Reverse().ToArray()) + treeMarker);
      WriteBinaryReferenceName(binaryReference);

      _prefixes.Push(nextPrefix);
    }

    public void AfterProcessSolution()
    {
      System.Console.WriteLine();
      // The key appears only in verbose mode, and the base WriteKey writes nothing.
      if (OutputWriter.Verbosity == OutputVerbosity.Verbose)
      {
        WriteKey();
      }
    }

    protected virtual void WriteKey()
    {
    }

    public void AfterProcessProject()
    {
      _prefixes.Pop();
    }

    public void AfterProcessBinaryReference()
    {
      _prefixes.Pop();
    }

    public void Visit(Solution solution)
    {
      // The prefix stack is reset here so one visitor can be reused for another solution.
      _prefixes = new Stack<string>();
      solution.AcceptVisitor(this);
    }

    public virtual void Visit(Project project)
    {
      project.AcceptVisitor(this);
    }

    public virtual void Visit(BinaryReference binaryReference)
    {
      binaryReference.AcceptVisitor(this);
    }

    public Position NextPosition { get; set; }

    protected virtual void WriteProjectName(Project project)
    {
      System.Console.WriteLine(Path.GetFileName(project.Name));
    }

    protected virtual void WriteBinaryReferenceName(BinaryReference binaryReference)
    {
      System.Console.WriteLine("{0} ({1})", binaryReference.Name, binaryReference.OriginalVersion);
    }
  }
}
