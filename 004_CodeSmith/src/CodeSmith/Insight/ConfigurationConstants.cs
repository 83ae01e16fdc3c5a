/*
 * Public string constants that name configuration parameters, each value spelled exactly as its
 * field name. Referencing them instead of repeating literals keeps each key's spelling in one
 * place.
 */
namespace CodeSmith.Insight
{
	/// <summary>
	/// String constants to be used when defining configuration parameters names in a configuration file.
	/// </summary>
	public static class ConfigurationConstants
	{
		/// <summary>
		/// Because these are const, each compiled caller holds its own copy of the string, so a
		/// changed value reaches a caller only after that caller is rebuilt. Renaming a field does
		/// not change the key unless the literal is edited too.
		/// </summary>
		public const string EnableAddLoadedModules = "EnableAddLoadedModules";
		public const string EnableAddMachineInfo = "EnableAddMachineInfo";
		public const string EnableAddRequestInfo = "EnableAddRequestInfo";
		public const string EnableAddScreenShot = "EnableAddScreenShot";
		public const string EnableAddUsageStats = "EnableAddUsageStats";
		public const string RecentHistoryLogLimit = "RecentHistoryLogLimit";
		public const string ConfigurationCacheSeconds = "ConfigurationCacheSeconds";
		public const string ErrorSleepSeconds = "ErrorSleepSeconds";
		public const string RetryCount = "RetryCount";
		public const string SupportEmail = "SupportEmail";
		public const string IgnoredHashes = "IgnoredHashes";
		public const string IgnoredPlatforms = "IgnoredPlatforms";
		public const string MinimizedHashes = "MinimizedHashes";
		public const string AutoMinimizeDetailCount = "AutoMinimizeDetailCount";
		public const string EnableNamespaceFilter = "EnableNamespaceFilter";
		public const string UserNamespaces = "UserNamespaces";
		public const string HashOnlyFirstUserMethod = "HashOnlyFirstUserMethod";
		public const string EmptyNamespaceIsUserMethod = "EmptyNamespaceIsUserMethod";
		public const string IncludeExceptionSignature = "IncludeExceptionSignature";
	}
}
