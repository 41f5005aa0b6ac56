/*
 * Describes one programming step: the constructor labels it "Step {id}", so id 3 gives "Step 3",
 * and keeps the step name; only Progress remains publicly settable.
 */
using System;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Robotics.ConsumerProgramming.Models;

public class ProgrammingItem
{
    public ProgrammingItem(int id, string programmingStepName)
    {
        Name = $"Step {id}";
        StepName = programmingStepName;
    }

    public string StepName { get; private set; }

    public string Name { get; private set; }

    public double Progress { get; set; }
}
