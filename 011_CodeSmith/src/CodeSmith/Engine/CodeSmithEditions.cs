using System;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Flags values combine; composite members bundle several editions for single checks.
    /// </summary>
    [Flags]
    public enum CodeSmithEditions
    {
        None =      0,
        Standard =  1,
        Professional = 2,
        SDK =      4,
        Server =       8,
        Beta =      16,
        Trial =     32,
        FullTrial = 64,
        ProfessionalTrial = 128,
        /// <summary>
        /// Editions of other versions; no license of this version sets them.
        /// </summary>
        Enterprise = 256,
        Team = 512,
        Subscription = 1024,
        CodeSmith = 2048,
        CodeSmithSQL = 4096,
        /// <summary>
        /// Beta is included in every composite, so beta builds pass all edition checks.
        /// </summary>
        StandardOrProfessionalOrTrial = Standard | Professional | Beta | Trial,
        ProfessionalOrProfessionalTrial = Professional | Beta | ProfessionalTrial,
        ProfessionalOrProfessionalTrialOrServer = Professional | Server | Beta | ProfessionalTrial,
        SDKOrProfessionalOrProfessionalTrial = SDK | Professional | Beta | ProfessionalTrial,
        All = Standard | Professional | Server | Beta | Trial | ProfessionalTrial,
        /// <summary>
        /// The editions that include the IDE integration.
        /// </summary>
        PRODUCTION = Professional | Enterprise | Team | Subscription | Beta | ProfessionalTrial
    }
}
