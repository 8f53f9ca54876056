/*
 * Holds a solution's file name and projects; AcceptVisitor announces the solution, marks each
 * project Middle, or Last for the final one, before that project walks itself, then closes.
 */
using System.Collections.Generic;

namespace Refix.Core.Structure
{
  public class Solution
  {
    public Solution()
    {
      Projects = new List<Project>();
    }

    public string FileName { get; set; }

    public List<Project> Projects { get; set; }

    public void AcceptVisitor(IPositionAwareStructureVisitor visitor)
    {
      visitor.ProcessSolution(this);
      for (int i = 0; i < Projects.Count; i++)
      {
        visitor.NextPosition = i == Projects.Count - 1 ? Position.Last : Position.Middle;
        Projects[i].AcceptVisitor(visitor);
      }
      visitor.AfterProcessSolution();
    }
  }
}
