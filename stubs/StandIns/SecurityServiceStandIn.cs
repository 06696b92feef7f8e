// Stand-in for the client's security service, which is part of the client outside this module:
// grants the policies its settings list and appends each audit event to a log file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NanoDropOne.Clients.Core.Interfaces.Security;
using SecurityInterfaces;

namespace Pegasus.Client.StandIns
{
    /// <summary>
    /// A policy is granted only when it is in the list (exact, ordinal). Each audit event is one
    /// tab-separated line: time, id, category, severity, category text, the message parameters
    /// joined with " | ", and for the 7-argument form the object id and comment.
    /// </summary>
    public class SecurityServiceStandIn : ISecurityService
    {
        private readonly object _gate = new object();
        private readonly HashSet<string> _grantedPolicies;
        private readonly string _auditLogPath;

        public SecurityServiceStandIn(IEnumerable<string> grantedPolicies, string auditLogPath)
        {
            _grantedPolicies = new HashSet<string>(grantedPolicies ?? new string[0], StringComparer.Ordinal);
            _auditLogPath = Path.GetFullPath(auditLogPath ?? throw new ArgumentNullException(nameof(auditLogPath)));
        }

        public bool GetBooleanPolicyValue(string policyName)
        {
            return policyName != null && _grantedPolicies.Contains(policyName);
        }

        public void AddAuditEvent(AuditEventId eventId, AuditEventCategory category, AuditEventSeverity severity, List<string> messageParameters, string categoryText)
        {
            Append(eventId, category, severity, messageParameters, categoryText, string.Empty);
        }

        public void AddAuditEvent(AuditEventId eventId, AuditEventCategory category, AuditEventSeverity severity, List<string> messageParameters, string categoryText, Guid objectId, string comment)
        {
            Append(eventId, category, severity, messageParameters, categoryText, "\t" + objectId.ToString("D") + "\t" + comment);
        }

        private void Append(AuditEventId eventId, AuditEventCategory category, AuditEventSeverity severity, List<string> messageParameters, string categoryText, string tail)
        {
            var line = string.Join("\t",
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture),
                eventId,
                category,
                severity,
                categoryText,
                string.Join(" | ", messageParameters ?? new List<string>())) + tail;
            lock (_gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_auditLogPath));
                File.AppendAllText(_auditLogPath, line + Environment.NewLine);
            }
        }
    }
}
