using System.Collections.Generic;
using org.apache.maven.shared.model;

namespace Quatedex.Build.Framework
{
    /// <summary>
    /// Lets the transformer rebuild a domain model from merged properties as a
    /// QuatedexProjectDomainModel.
    /// </summary>
    public class PomDomainModelFactory : DomainModelFactory
    {
        public PomDomainModelFactory()
        { }

        public DomainModel createDomainModel(java.util.List modelProperties)
        {
            return new QuatedexProjectDomainModel(modelProperties);
        }
    }
}
