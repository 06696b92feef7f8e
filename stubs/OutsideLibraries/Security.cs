// Contract of the client's security service, which is not part of this module: the members this module calls.
using System;
using System.Collections.Generic;
using SecurityInterfaces;

namespace SecurityInterfaces
{
    public enum AuditEventId
    {
        MethodCreated, MethodEdited, ChemometricMethodDeleted
    }

    public enum AuditEventCategory
    {
        FileAccess, Methods
    }

    public enum AuditEventSeverity
    {
        Info, Information
    }
}

namespace NanoDropOne.Clients.Core.Interfaces.Security
{
    /// <summary>Policy look-up and audit trail of the client.</summary>
    public interface ISecurityService
    {
        bool GetBooleanPolicyValue(string policyName);
        void AddAuditEvent(AuditEventId eventId, AuditEventCategory category, AuditEventSeverity severity, List<string> messageParameters, string categoryText);
        void AddAuditEvent(AuditEventId eventId, AuditEventCategory category, AuditEventSeverity severity, List<string> messageParameters, string categoryText, Guid objectId, string comment);
    }
}
