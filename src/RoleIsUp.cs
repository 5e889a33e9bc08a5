/*
 * Role-specific is-up command record that inherits everything from IsUpCommand and adds nothing.
 */
using dalrimex.Bus.Saga.Contracts;

namespace dalrimex.Role.Core;

public record RoleIsUp : IsUpCommand;
