using System;

[AttributeUsage(AttributeTargets.All)]
public sealed class MetadataAttribute : Attribute
{
    private string label;
    private Type targetType;

    public MetadataAttribute(string label)
    {
        this.label = label;
    }

    public MetadataAttribute()
    {
    }

    public string Label
    {
        get
        {
            return label;
        }
        set
        {
            label = value;
        }
    }

    public Type TargetType
    {
        get
        {
            return targetType;
        }
        set
        {
            targetType = value;
        }
    }
}
