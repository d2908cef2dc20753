/*
 * Marker requirement with no data; when it fails, authorization answers 404.
 */
using Microsoft.AspNetCore.Authorization;

namespace Jalsanix.Payments.Service.Handlers;

public class Show404Requirement : IAuthorizationRequirement;
