namespace Evmeto.RunbookStudio.Models
{
  using System.Collections.Generic;
  using System.Linq;

  using EnsureThat;

  using Newtonsoft.Json;

  using Sqo.Attributes;

  /// <summary>
  /// Class SubscriptionEx.
  /// </summary>
  public static class SubscriptionEx
  {
    /// <summary>
    /// Determines whether the specified source is not deleted.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns><c>true</c> if the specified source is not deleted; otherwise, <c>false</c>.</returns>
    public static bool IsNotDeleted(this Subscription source)
    {
      // Ensure.Any.IsNotNull returns its argument, which lets the null check and the State read
      // happen in one expression.
      return (SubscriptionState.Deleted != Ensure.Any.IsNotNull(source).State);
    }

    /// <summary>
    /// Determines whether the specified source is deleted.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns><c>true</c> if the specified source is deleted; otherwise, <c>false</c>.</returns>
    public static bool IsDeleted(this Subscription source)
    {
      return (SubscriptionState.Deleted == Ensure.Any.IsNotNull(source).State);
    }

    /// <summary>
    /// Determines whether this instance is not disabled.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns><c>true</c> if this instance is not disabled; otherwise, <c>false</c>.</returns>
    public static bool IsNotDisabled(this Subscription source)
    {
      Ensure.Any.IsNotNull(source, nameof(source));

      // Unknown and Warned count as not disabled; every other state, including Deleted, returns
      // false.
      switch (source.State)
      {
        case SubscriptionState.Enabled:
        case SubscriptionState.Unknown:
        case SubscriptionState.Warned:
          return true;
        default:
          return false;
      }
    }
  }

  /// <summary>
  /// Class Subscription.
  /// </summary>
  public sealed class Subscription : CloudResource
  {
    private List<string> _managedBy;

    /// <summary>
    /// Initializes a new instance of the <see cref="Subscription"/> class.
    /// </summary>
    public Subscription()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Subscription"/> class.
    /// </summary>
    public Subscription(System.Guid id, string name, System.Guid parentId)
      : base(id, name, parentId)
    {
    }

    /// <summary>
    /// Gets the subscription equality comparer.
    /// </summary>
    public static IEqualityComparer<Subscription> EqualityComparer { get; } = new SubscriptionEqualityComparer();

    /// <summary>
    /// Gets or sets the state.
    /// </summary>
    public SubscriptionState State { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is excluded from synchronization.
    /// </summary>
    public bool IsExcludedFromSynchronization { get; set; }

    /// <summary>
    /// Gets or sets the managed by list.
    /// </summary>
    public List<string> ManagedBy
    {
      // Lazily creates the list, so it never reads as null.
      get => _managedBy ?? (_managedBy = new List<string>());
      // Copies the supplied list so it is not shared with the caller; null throws here.
      set => _managedBy = new List<string>(value);
    }

    /// <inheritdoc />
    public override string ToString() => Name;

    /// <inheritdoc />
    public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);

    /// <summary>
    /// Two subscriptions are equal when their Ids are equal; two null subscriptions are also equal.
    /// </summary>
    private sealed class SubscriptionEqualityComparer : IEqualityComparer<Subscription>
    {
      /// <inheritdoc />
      public bool Equals(Subscription x, Subscription y)
      {
        return (x?.Id == y?.Id);
      }

      /// <inheritdoc />
      public int GetHashCode(Subscription obj)
      {
        // A null subscription hashes to 0.
        return obj?.Id.GetHashCode() ?? 0;
      }
    }
  }
}
