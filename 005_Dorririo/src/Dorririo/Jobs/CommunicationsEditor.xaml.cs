/*
 * A plain class with only an empty constructor and no state.
 */
using System.Windows.Controls;
using Cards.Documents;

namespace DorriRio.Jobs;

public class CommunicationsEditor {
				public CommunicationsEditor() {
								
				}
}
