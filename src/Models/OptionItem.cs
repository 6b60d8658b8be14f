/*
 * Two immutable value-and-label pairs, one with a string value and one with an int value, each set
 * once through its constructor.
 */
namespace Pn2MbConfigurator.Models;

public sealed class OptionItem
{
    public OptionItem(string value, string label)
    {
        Value = value;
        Label = label;
    }

    public string Value { get; }
    public string Label { get; }
}

public sealed class IntOptionItem
{
    public IntOptionItem(int value, string label)
    {
        Value = value;
        Label = label;
    }

    public int Value { get; }
    public string Label { get; }
}
