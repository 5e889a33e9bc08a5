/*
 * Ardalis specification that matches profiles by one Id, or by any Id in a given collection.
 */
using Ardalis.Specification;

namespace dalrimex.Role.Core.Domain.Profiles.Specifications;

public class ProfileByIdSpec : Specification<IProfile>
{
    public ProfileByIdSpec(Guid id)
    {
        Query.Where(x => x.Id == id);
    }

    public ProfileByIdSpec(IEnumerable<Guid> ids)
    {
        Query.Where(x => ids.Contains(x.Id));
    }
}
