/*
 * Meets the ITestDialogs contract without showing any dialog. Dismiss and ShowInstruction calls do
 * nothing. Every conditional-instruction variant returns true without evaluating its condition or
 * invoking its delegate, and the async variants return already-completed tasks holding true. Input
 * dialogs return a boxed true rather than user input.
 */
using System.Threading.Tasks;
using TifBase.Interfaces;
using Condition = TifBase.Interfaces.Condition;

namespace Robotics.ConsumerProgramming.Models;

public class TestDialogs : ITestDialogs
{
    public void DismissDialog()
    {
    }

    public void DismissDialog(bool wasCanceled)
    {
    }

    public void DismissInputDialog(object returnValue)
    {
    }

    /// <summary>
    /// The TIF string, response name, condition and expected value are never read, so a caller
    /// waiting for a device response gets true immediately.
    /// </summary>
    public bool ShowConditionalInstruction(string tifString, string tifResponseName,
        Condition condition, object waitForValue, string title, string description)
    {
        return true;
    }

    public bool ShowConditionalInstruction(string tifString, string tifResponseName,
        Condition condition, object waitForValue, string title, string description, TifBase.Linking.INode node)
    {
        return true;
    }

    public bool ShowConditionalInstruction(string tifString, string tifResponseName,
        Condition condition, object waitForValue, string title, string description, string mediaResource)
    {
        return true;
    }

    /// <summary>
    /// The delegate is never called, so none of its side effects happen and its result never
    /// affects the answer.
    /// </summary>
    public bool ShowConditionalInstructionWithCallback(string title, string description, System.Func<bool> conditionalDelegate)
    {
        return true;
    }
    public bool ShowConditionalInstructionWithCallback(string title, string description,
        System.Func<bool> conditionalDelegate, string mediaResource)
    {
        return true;
    }
    public bool ShowConditionalInstructionWithCallbackAndProgress(string title, string description, System.Func<bool> conditionalDelegate, ProgressType progressType)
    {
        return true;
    }

    public bool ShowConditionalInstructionWithCallbackAndProgress(string title, string description, System.Func<bool> conditionalDelegate, ProgressType progressType, string mediaResource)
    {
        return true;
    }

    /// <summary>
    /// Task.FromResult produces a task that has already completed, so an await on it continues
    /// without yielding.
    /// </summary>
    public Task<bool> ShowConditionalInstructionWithCallbackAndProgressAsync(string title, string description, System.Func<Task<bool>> conditionalDelegate, ProgressType progressType)
    {
        return Task.FromResult(true);
    }

    public Task<bool> ShowConditionalInstructionWithCallbackAndProgressAsync(string title, string description,
        System.Func<Task<bool>> conditionalDelegate, ProgressType progressType, string mediaResource)
    {
        return Task.FromResult(true);
    }
    public Task<bool> ShowConditionalInstructionWithCallbackAsync(string title, string description, System.Func<Task<bool>> conditionalDelegate)
    {
        return Task.FromResult(true);
    }

    public Task<bool> ShowConditionalInstructionWithCallbackAsync(string title, string description,
        System.Func<Task<bool>> conditionalDelegate, string mediaResource)
    {
        return Task.FromResult(true);
    }
    /// <summary>
    /// The caller receives the boolean true as an object, not text entered by a user; code that
    /// casts the result must expect a bool.
    /// </summary>
    public object ShowInputDialog(string title, string description)
    {
        return true;
    }

    public object ShowInputDialog(string title, string description, string mediaResource)
    {
        return true;
    }

    /// <summary>
    /// Does nothing; no instruction is shown and nothing waits for acknowledgement.
    /// </summary>
    public void ShowInstruction(string title, string description)
    {
    }

    public void ShowInstruction(string title, string description, string mediaResource)
    {
    }
}
