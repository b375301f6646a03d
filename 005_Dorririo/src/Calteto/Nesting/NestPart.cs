/*
 * Represents a count of identical pieces of one length and works out how many of them fit on, or
 * are needed to cover, a given stock length. It produces candidate single-part columns for the
 * nesting engine and can expand into single pieces. Add and Subtract return new instances rather
 * than changing this one. Equality and ordering go by length first, then quantity.
 */
using System;
using System.Collections.Generic;

namespace Calteto.Nesting
{
    
    
    public class NestPart : IComparable
    {
        public NestPart()
        {
            
        }

        public NestPart(int quan, double length)
        {
            this.quan = quan;
            this.length = length;
        }
        
        
        public int quan;
        public double length;
        /// <summary>
        /// Anything that is not a NestPart, null included, compares as -1, so Equals is false for
        /// it.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is NestPart)
            {
                var other = (NestPart)obj;
                return Compare(other);
            }

            return -1;
        }

        public int QuantityToFill(double stockLength)
        {
            // Whole pieces that fit, capped at quan. Example: stock 20 and length 6 give 3; with
            // quan 2 the answer is 2.
            int result = (int)Math.Floor(stockLength / length);
            if (result > quan)
            {
                return quan;
                
            }

            return result;

        }

        public double TotalLength => quan * length;
        public int QuantityToReplace(double stockLength)
        {
            // Rounds up instead: 20 / 6 gives 4 pieces, again capped at quan.
            int result = (int)Math.Ceiling(stockLength / length);
            if (result > quan)
            {
                return quan;
                
            }

            return result;

        }

        public bool CanReplace(double stockLength)
        {
            // True only when fewer than all quan pieces are needed to cover the stock length.
            return QuantityToReplace(stockLength) < quan;
        }

        public NestPart Clone()
        {
            
            return new NestPart()
            {
                length = length,
                quan = quan
            };
        }

        public NestPart CloneSingle()
        {
            return new NestPart()
            {
                length = length,
                quan = 1
            };
        }

        public IEnumerable<NestPart> AsSingles()
        {
            // Lazy: yields quan clones with quan 1, and nothing when quan is 0 or less.
            for (int i = 0; i < quan; i++)
            {
                yield return CloneSingle();
            }
        }
        public int QuantityToMake(double stockLength)
        {
            int full = QuantityToFill(stockLength);
            // Integer division, so at least one piece must fit or this throws
            // DivideByZeroException.
            return quan / full;
        }

        public NestColumn DefaultColumn(double stockLength)
        {
            var result = new NestColumn(stockLength);
            
            int min = Math.Min(quan, QuantityToFill(stockLength));
            // Null when not even one piece fits.
            if (min == 0)
            {
                return null;
            }
            result.AddItems(new NestPart[]
            {
                new NestPart()
                {
                    quan = min,
                    length = length
                }
            });
            return result;
        }

        public NestColumn SingleColumn(double stockLength)
        {
            // Null when the part is longer than the stock.
            if (length > stockLength) return null;
            NestPart[] items = { new NestPart() { quan = 1, length = length } };
            return new NestColumn(stockLength, items);
        }
        public IEnumerable<NestColumn> DefaultColumns(double stockLength)
        {
            // Example: length 6 on stock 20 with quan 5 gives total 3, so columns with 1, 2 and 3
            // pieces are yielded; none when no piece fits.
            int total = Math.Min(quan, QuantityToFill(stockLength));

            

            for (int i = 1; i <= total; i++)
            {
                NestPart[] items = { new NestPart() { quan = i, length = length } };
                var result = new NestColumn(stockLength, items);

                yield return result;
            }

            
            
        }

        public string ToJson()
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            b.Append("{");
            b.AppendFormat("quan : {0}, length : {1}", quan, length);
            b.Append("}");
            return b.ToString();
        }

        public NestPart Replacement(double length)
        {

            return null;

        }

        public override bool Equals(object obj)
        {
            // Equal only when both length and quan match, in step with GetHashCode.
            return this.CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(quan, length);
        }

        public int Compare(NestPart part)
        {
            // Length decides first; quantity only breaks ties.
            if (length == part.length)
            {
                if (quan == part.quan)
                {
                    return 0;
                }
                if (quan > part.quan)
                {
                    return 1;
                }

                return -1;

            }
            if (length > part.length)
            {
                return 1;
            }

            return -1;
        }

        public NestPart Subtract(int used)
        {
            int newQuan = quan - used;
            // Clamped at zero rather than going negative.
            if (newQuan < 0)
            {
                newQuan = 0;
            }

            return new NestPart()
            {
                quan = newQuan,
                length = length
            };
        }

        public NestPart Add(int used)
        {
            return new NestPart()
            {
                quan = quan + used,
                length = length
            };
        }


    }
}
