namespace Evmeto.RunbookStudio.Models
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using EnsureThat;

  using Sqo.Attributes;

  /// <summary>
  /// Class ConnectionAsset.
  /// </summary>
  public sealed class ConnectionAsset : CloudResource
  {
    /// <summary>
    /// Field values are keyed by field name and created on first read.
    /// </summary>
    private Dictionary<string, ConnectionFieldValue> _fieldValues;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionAsset"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="ArgumentNullException"><paramref name="other"/>.</exception>
    public ConnectionAsset(ConnectionAsset other) : base(other)
    {
      // The base copy constructor has already run before this check.
      Ensure.Any.IsNotNull(other, nameof(other));

      ConnectionType = other.ConnectionType;
      // Each field value is cloned, so changes to the copy's fields do not reach the source.
      FieldValues = other.FieldValues.ToDictionary(x => x.Key, x => new ConnectionFieldValue(x.Value));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionAsset"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="parentId">The parent identifier.</param>
    public ConnectionAsset(string name, Guid parentId) : base(name, parentId)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionAsset"/> class.
    /// </summary>
    public ConnectionAsset()
    {
    }

    /// <summary>
    /// Gets or sets the type of the connection.
    /// </summary>
    [Text]
    public string ConnectionType { get; set; }

    /// <summary>
    /// Gets or sets the field values.
    /// </summary>
    public Dictionary<string, ConnectionFieldValue> FieldValues
    {
      get => _fieldValues ?? (_fieldValues = new Dictionary<string, ConnectionFieldValue>());
      // Keeps the caller's dictionary as it is, without copying it.
      set => _fieldValues = value;
    }

    /// <inheritdoc />
    public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);

    /// <inheritdoc />
    public override string ToString() => Name ?? string.Empty;
  }
}
