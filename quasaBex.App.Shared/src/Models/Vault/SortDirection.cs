/*
 * Defines the vault search sort key and direction; PerformSearch defaults to LastModified and
 * Descending.
 */
using System;

namespace quasaBex.App.Shared.Models.Vault
{
    public enum SortBy
    {
        LastModified,
        Name,
        Type,
        Size
    }

    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
