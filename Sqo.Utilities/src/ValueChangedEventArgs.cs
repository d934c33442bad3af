/*
 * Event data holding a value, a key, a count and an owning MappedEntity, each exposed as a get/set
 * method pair; fields stay null or zero until set.
 */
using System;
using Sqo;

internal sealed class ValueChangedEventArgs : EventArgs
{
    private object value;
    private string key;
    private int count;
    private MappedEntity owner;

    public ValueChangedEventArgs()
    {
    }

    public object GetValue()
    {
        return value;
    }
    public void SetValue(object value)
    {
        this.value = value;
    }

    public string GetKey()
    {
        return key;
    }
    public void SetKey(string key)
    {
        this.key = key;
    }

    public int GetCount()
    {
        return count;
    }
    public void SetCount(int count)
    {
        this.count = count;
    }

    public MappedEntity GetOwner()
    {
        return owner;
    }
    public void SetOwner(MappedEntity owner)
    {
        this.owner = owner;
    }
}
