// Stand-in for the Jallavik CMS (host program): search and synonym exceptions.
using System;

namespace Jallavik.Cms.Search
{
    public class SearchException : Exception
    {
        public SearchException(Exception innerException) : base(innerException?.Message, innerException) { }

        protected SearchException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class InvalidPropertyException : SearchException
    {
        public InvalidPropertyException(Exception innerException) : base(innerException) { }

        internal InvalidPropertyException(string message) : base(message, null) { }
    }

    public class MalformedExpressionException : SearchException
    {
        public MalformedExpressionException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class InvalidScopeException : SearchException
    {
        public InvalidScopeException(Exception innerException) : base(innerException) { }
    }

    public class EmptyQueryException : SearchException
    {
        public EmptyQueryException(Exception innerException) : base(innerException) { }
    }

    public class AllNoiseException : SearchException
    {
        public AllNoiseException(Exception innerException) : base(innerException) { }
    }

    public class SearchAuthorizationException : SearchException
    {
        public SearchAuthorizationException(Exception innerException) : base(innerException) { }
    }

    public class NoResultsException : SearchException
    {
        public NoResultsException(Exception innerException) : base(innerException) { }
    }

    public class EmptyReturnPropertiesException : SearchException
    {
        public EmptyReturnPropertiesException(Exception innerException) : base(innerException) { }
    }

    public class DuplicateSynonymException : Exception
    {
        public DuplicateSynonymException() : base("A term of the synonym set is already used in this or another synonym set.") { }
    }

    public class SynonymSetNotSavedException : Exception
    {
        public SynonymSetNotSavedException(Exception innerException) : base("The synonym set was not saved: " + innerException?.Message, innerException) { }
    }
}

namespace Jallavik.Cms.Search.Exceptions
{
    public class InvalidResultFieldException : Exception
    {
        public InvalidResultFieldException(string message) : base(message) { }
    }
}
