/*
 * Declares the Generate callback used to fill nesting column grids for parts.
 */
namespace Calteto.Nesting
{
    public delegate void Generate(NestColumn[,] columns, double[,] sizes, int row, int column, double goalLength, double size, NestPart part);
}
