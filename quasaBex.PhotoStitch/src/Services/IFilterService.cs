/*
 * Returns the available Filter models asynchronously, as one collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using quasaBex.PhotoStitch.Models;

namespace quasaBex.PhotoStitch.Services;

public interface IFilterService
{
    Task<ICollection<Filter>> GetFiltersAsync();
}
