/*
 * Abstract base pairing a name, fixed at construction, with a value each subclass supplies through
 * GetValue.
 */
namespace Garrora.Data;

public abstract class FieldSaver
{
    public abstract object GetValue();

    public FieldSaver(string name)
    {
        Name = name;
    }

    public string Name { get; private set; }
}
