/*
 * Ardalis specification that matches roles by one Id, or by any Id in a given collection.
 */
using Ardalis.Specification;

namespace dalrimex.Role.Core.Domain.Roles.Specifications;

public class RoleByIdSpec : Specification<IRole>
{
    public RoleByIdSpec(Guid id)
    {
        Query.Where(x => x.Id == id);
    }

    public RoleByIdSpec(IEnumerable<Guid> ids)
    {
        Query.Where(x => ids.Contains(x.Id));
    }
}
