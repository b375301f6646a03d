/*
 * Exception for an invalid client query; Message adds a fixed prefix and a trailing space to the
 * text given.
 */
using System.IO.Compression;
using System.Text.Json;

namespace Cards.Documents;
internal class InvalidQueryException: Exception
{
    private string message;

    public InvalidQueryException(string message)
    {
        this.message = message + " ";
    }

    public override string Message => "The client query is invalid: " + message;
}
