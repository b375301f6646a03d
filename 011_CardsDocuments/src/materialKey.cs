/*
 * Value-equality records keying materials by type and size, or with grade.
 */
namespace Cards.Documents;

public record materialKey(string type, string size);
public record materialFullKey(string type, string size, string grade);
