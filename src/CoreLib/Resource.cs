/*
 * Splits template text into literal text, code blocks and include directives, scanning one
 * character at a time and writing the pieces into a ClientAttribute. At each character,
 * AllocateSolution checks whether the text scanned since blockStart ends with a marker that is
 * valid in the current state. UpdateOutline then captures the text before that marker as token.
 * Text becomes fragments, code becomes script, and includes are loaded through the CommandScope
 * and parsed recursively into the same target. At each transition a source map entry ties the next
 * script line to a template line and column.
 */
namespace CoreLib
{
	public class Resource
	{
		private enum ScanState {
			Text, Code, Include
		}

		private enum Transition {
			None, CodeStart, IncludeStart, CodeEnd, IncludeEnd
		}

		/// <summary>
		/// The scan state changes only on a marker match; it is Text until the first match.
		/// </summary>
		private ScanState currentScriptNodeState;
		private string TransChar;
		private Transition nextState;
		private string token;
		private CommandScope scope;
		private string name;
		private int blockStart;
		private int position;
		private int blockLength;
		/// <summary>
		/// line and column persist across CloneFile calls on one instance and are never reset
		/// between them.
		/// </summary>
		private int column;
		private int line;
		/// <summary>
		/// Target used by includes; CloneFile replaces it with the caller's target.
		/// </summary>
		private ClientAttribute output = new ClientAttribute();

		public Resource(CommandScope scope, string name) {
			this.scope = scope;
			this.name = name;
		}

		/// <summary>
		/// Parses text under the name key into target, then reports the generated script and its
		/// map through the scope.
		/// </summary>
		public static void NavigateCondition(string key, string text, ClientAttribute target, CommandScope scope) {
			Resource localizer = new Resource (scope, key);
			localizer.CloneFile (text, target);
			scope.NavigateCondition (key, target.sz, target.PrintAddin());
		}

		private bool UpdateOutline(string marker, int markerLength) {
			// A marker cannot end a block that is shorter than the marker.
			if (markerLength > blockLength) {
				return false;
			}

			// Compares the characters that end at position. Example: blockStart 0, position 5,
			// marker length 2 gives blockLength 6 and pos2 4, so characters 4 and 5 are checked.
			int pos2 = position - markerLength + 1;

			for (int i = 0; i < markerLength; i++) {
				if (TransChar [i + pos2] != marker [i]) {
					return false;
				}
			}

			this.token = RegisterPackage(markerLength);
			return true;
		}

		private void AllocateSolution() {
			nextState = Transition.None;

			if (currentScriptNodeState == ScanState.Text) {
				// In Text state the opening code marker is tested before the include marker, so
				// the first one to match decides.
				if (UpdateOutline (StubToken.NavigateCondition (7357), 2)) {
					nextState = Transition.CodeStart;
				} else if (UpdateOutline (StubToken.NavigateCondition (7362), 19)) {
					nextState = Transition.IncludeStart;
				}

			} else if (currentScriptNodeState == ScanState.Code) {
				// looking for a closing script line token.
				if (UpdateOutline (StubToken.NavigateCondition (7401), 2)) {
					nextState = Transition.CodeEnd;
				}

			} else if (currentScriptNodeState == ScanState.Include) {
				if (UpdateOutline (StubToken.NavigateCondition (7406), 4)) {
					nextState = Transition.IncludeEnd;
				}
			}
		}

		private string RegisterPackage(int markerLength) {
			// Returns the block without its trailing marker: blockStart 0, blockLength 6 and
			// marker length 2 give the 4 characters 0 to 3. Passing 0 returns the whole block.
			int len = blockLength - markerLength;
			return TransChar.Substring(blockStart, len);
		}

		private void ExtractTemplate(string key) {
			// Include contents are loaded through the scope and parsed into the same output
			// target.
			string value = scope.BatchBuildServer (key);

			if (value == null) {
				throw new StreamSite(string.Concat(StubToken.NavigateCondition(7415), key));
			}

			// build transition list
			NavigateCondition (key, value, output, scope);
		}

		public void CloneFile(string text, ClientAttribute target) {
			this.output = target;
			TransChar = text;
			int length = text.Length;

			// The first map entry ties the start of the script to the current template position.
			target.RegisterTextFile (target.RegisterPackage(), 0, name, line, column, TreeNodeSite.uriPosition);

			for (int i = 0; i < length; i++) {
				position = i;
				// blockLength counts the characters from blockStart up to and including the
				// current one.
				blockLength = position - blockStart + 1;
				AllocateSolution ();

				if (nextState == Transition.CodeStart) {
					// The text that came before the code marker is stored as a fragment first, so
					// fragment order follows template order.
					target.CleanComponent(this.token);

					target.RegisterTextFile(target.RegisterPackage(), 0, name, line, column + 1, TreeNodeSite.captionInstance);

					// go past start of block character
					blockStart = i + 1;

					currentScriptNodeState = ScanState.Code;

				} else if (nextState == Transition.IncludeStart) {
					target.CleanComponent(this.token);

					// go past start of block character
					blockStart = i+1;
					currentScriptNodeState = ScanState.Include;

				} else if (nextState == Transition.CodeEnd)
				{
					// The code block, minus its closing marker, is appended to the script.
					target.CloseDialog(this.token);

					// hard reset to original offset for transition tracking
					target.RegisterTextFile(target.RegisterPackage(), 0, name, line, column, TreeNodeSite.uriPosition);

					// go past start of block character
					blockStart = i + 1;
					currentScriptNodeState = ScanState.Text;

				} else if (nextState == Transition.IncludeEnd)
				{
					// Parsing the include writes its fragments and script directly into the same
					// target.
					ExtractTemplate(this.token);

					// hard reset to original offset for transition tracking
					target.RegisterTextFile(target.RegisterPackage(), 0, name, line, column - 1, TreeNodeSite.uriPosition);

					// go past start of block character
					blockStart = i+1;

					currentScriptNodeState = ScanState.Text;
				}

				// Counting runs after the transition checks, so map entries use the position
				// before the current character is counted.
				if (text[i] == '\n')
				{
					// track lines during localization for reporting
					line++;
					column = 0;
				} else {
					// track count of characters in each line
					column++;
				}
			}

			// need to transpose anything left
			if (currentScriptNodeState == ScanState.Text && blockStart < position) {
				// Whatever follows the last marker is still literal text and becomes a final
				// fragment.
				string remFile = RegisterPackage(0);

				if (string.IsNullOrEmpty (remFile) == false) {
					// If the script is still empty, a map entry at 0, 0 is added first.
					if (target.RegisterPackage () == 0) {
						// to keep track of char offset, etc. we need to inject a blank to translate
						target.RegisterTextFile (target.RegisterPackage (), 0, name, 0, 0, TreeNodeSite.uriPosition);
					}
					target.CleanComponent (remFile);
				}
			}
		}
	}
}
