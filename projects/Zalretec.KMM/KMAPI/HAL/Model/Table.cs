/*
 * Forms the base for command, data and event tables, holding the command text, description, tag
 * and user level that each kind shares.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KMAPI.HAL.Model.Tables;

namespace Zalretec.KMAPI.HAL.Model
{
    public abstract class Table
    {
        public string Command { get; internal set; }

        /// <summary>
        /// Takes the first two characters of Command, so Command must be set and must be at least
        /// two characters long.
        /// </summary>
        public string Identifier { get { return Command.Substring(0, 2); } }

        public string Information { get; internal set; }

        public KMMTag? KMMTag { get; internal set; } = null;

        public UserLevel UserLevel { get; internal set; } = UserLevel.Invalid | UserLevel.CustomerService | UserLevel.Engineering | UserLevel.Production;

        /// <summary>
        /// Copies Command, Information and UserLevel only; KMMTag stays null here unless the
        /// derived copy sets it.
        /// </summary>
        protected internal Table(Table other)
        {
            Command = other.Command;
            Information = other.Information;
            UserLevel = other.UserLevel;
        }

        internal Table()
        { }

        public override string ToString()
        {
            return Information + " (" + Command + ")";
        }
    }
}
