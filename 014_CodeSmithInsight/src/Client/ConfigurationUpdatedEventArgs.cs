/*
 * Reports that an asynchronous configuration request has finished. It exposes the
 * ConfigurationResponse given at construction alongside the standard error, cancellation and
 * user-state fields.
 */
using System;
using System.ComponentModel;
using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client {
	public class ConfigurationUpdatedEventArgs : AsyncCompletedEventArgs {
		private readonly ConfigurationResponse _configurationResponse;

		public ConfigurationUpdatedEventArgs(ConfigurationResponse configurationResponse, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState) {
			_configurationResponse = configurationResponse;
		}

		public ConfigurationResponse ConfigurationResponse {
			get { return _configurationResponse; }
		}
	}
}
