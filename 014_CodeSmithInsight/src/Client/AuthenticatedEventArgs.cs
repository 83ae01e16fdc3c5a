/*
 * Carries the outcome of an asynchronous authentication: the standard error, cancellation and
 * user-state fields, plus whether it succeeded.
 */
using System;
using System.ComponentModel;

namespace CodeSmith.Insight.Client {
	public class AuthenticatedEventArgs : AsyncCompletedEventArgs {
		public AuthenticatedEventArgs(Exception error, bool cancelled, object userState, bool isSuccessful)
			: base(error, cancelled, userState) {
			IsSuccessful = isSuccessful;
		}

		public bool IsSuccessful { get; private set; }
	}
}
