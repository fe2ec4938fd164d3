/*
 * Carries the task name that TcCenterTaskBase reads as its DatabaseIdentifier.
 */
using System;

namespace Tool.TestCenter.Workflow.Tasks
{
    public class TaskNameAttribute : Attribute
    {
        public string Name { get; }

        public TaskNameAttribute(string name)
        {
            Name = name;
        }
    }
}
