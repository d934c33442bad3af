namespace Evmeto.RunbookStudio.Models
{
  using System;

  using Newtonsoft.Json;

  using Sqo.Attributes;

  /// <summary>
  /// Class CertificateAsset.
  /// </summary>
  public sealed class CertificateAsset : CloudResource
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CertificateAsset"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="parentId">The parent identifier.</param>
    public CertificateAsset(string name, Guid parentId) : base(name, parentId)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CertificateAsset"/> class.
    /// </summary>
    public CertificateAsset()
    {
    }

    /// <summary>
    /// Gets or sets the expiry time.
    /// </summary>
    public DateTimeOffset? ExpiryTime { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is exportable.
    /// </summary>
    public bool IsExportable { get; set; }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Gets or sets the path.
    /// </summary>
    [Text]
    public string Path { get; set; }

    /// <summary>
    /// Gets or sets the thumbprint.
    /// </summary>
    [Text]
    public string Thumbprint { get; set; }

    /// <summary>
    /// Gets or sets the data.
    /// Base-64 encoded PFX file
    /// </summary>
    [Text]
    public string Data { get; set; }

    /// <inheritdoc />
    public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);

    /// <inheritdoc />
    public override string ToString() => Name;
  }
}
