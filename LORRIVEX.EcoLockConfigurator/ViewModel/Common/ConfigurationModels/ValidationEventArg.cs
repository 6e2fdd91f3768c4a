/*
 * Carries one validation outcome for a property group. Error is true exactly when a message is
 * given, so a null message means valid.
 */
using System;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels
{
    public class ValidationEventArg : EventArgs
    {
        public ValidationEventArg(int[] groupId, string errorMessage)
        {
            GroupId = groupId;
            Error = errorMessage != null;
            Message = errorMessage;
        }

        public int[] GroupId { get; }

        public bool Error { get; }

        public string Message { get; }
    }
}
