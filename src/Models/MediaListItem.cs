/*
 * Plain data holder pairing an image source and grouped names with a generation and media index.
 */
using TifBase.Robotics.Enumerations;

namespace Robotics.ConsumerProgramming.Models;

public class MediaListItem
{
    public string ImageSource { get; set; }
    public string GroupedNames { get; set; }
    public Generation Generation { get; set; }
    public int MediaIndex { get; set; }
}
