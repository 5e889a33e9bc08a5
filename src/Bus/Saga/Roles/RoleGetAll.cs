using dalrimex.Bus.Saga;
using dalrimex.Core.Interfaces.Entity;
using dalrimex.Role.Core.Bus.Replication.Roles.Interfaces;
using dalrimex.Role.Core.Domain.Roles;

namespace dalrimex.Role.Core.Bus.Saga.Roles;

/// <summary>
/// Role get all command.
/// </summary>
public static class RoleGetAll
{
    /// <summary>
    /// Id command.
    /// </summary>
    public sealed record IdsCommand;

    /// <summary>
    /// Role id response.
    /// </summary>
    public sealed record IdsResponse : EntityResponseGetAllBase<IdsData>;

    /// <summary>
    /// Role id data.
    /// </summary>
    public sealed record IdsData : IRoleDeleted
    {
        /// <summary>
        /// Role id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Role scope.
        /// </summary>
        public RoleScope Scope { get; set; }
    }

    /// <summary>
    /// Role get all command.
    /// </summary>
    public sealed record Command;

    /// <summary>
    /// Role get all response.
    /// </summary>
    public sealed record Response : EntityResponseGetAllBase<Data>;

    /// <summary>
    /// Role data.
    /// </summary>
    public sealed record Data : IRole, IExternalReference, IAuditable
    {
        /// <summary>
        /// Role id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Role operation id;
        /// </summary>
        public Guid OperationId { get; set; }
        
        /// <summary>
        /// Parent role id.
        /// </summary>
        public Guid? ParentId { get; set; }
        
        /// <summary>
        /// Role scope.
        /// </summary>
        public RoleScope Scope { get; set; }

        /// <summary>
        /// Role name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Role type.
        /// </summary>
        public RoleType Type { get; set; }

        /// <summary>
        /// Color.
        /// </summary>
        public string? Color { get; set; }

        /// <summary>
        /// Icon.
        /// </summary>
        public string? Icon { get; set; }

        /// <summary>
        /// Search filter id.
        /// </summary>
        public Guid? SearchFilterId { get; set; }
        
        /// <summary>
        /// External reference.
        /// </summary>
        public string ExternalReference { get; set; }
        
        /// <summary>
        /// Created by.
        /// </summary>
        public string CreatedBy { get; set; }
        
        /// <summary>
        /// Created at.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        
        /// <summary>
        /// Last modified by.
        /// </summary>
        public string LastModifiedBy { get; set; }
        
        /// <summary>
        /// Last modified at.
        /// </summary>
        public DateTime LastModifiedAt { get; set; }

        /// <summary>
        /// Sets the non-nullable strings to empty so a record built before its fields are filled
        /// never holds null in them. ExternalReference gets no default here and stays null until it
        /// is set.
        /// </summary>
        public Data()
        {
            // Name starts empty rather than null, so a message that omits it still satisfies
            // IRole's non-nullable string.
            Name = string.Empty;
            // CreatedBy and LastModifiedBy start empty, so auditing code reading an unfilled
            // record finds an empty string, not null. CreatedAt and LastModifiedAt keep DateTime's
            // default value until set.
            CreatedBy = string.Empty;
            LastModifiedBy = string.Empty;
        }
    }
}
