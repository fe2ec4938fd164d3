/*
 * Runs robot scripts from .rbd files. The constructor checks the path, Compile reads the file into
 * a flat command list with Repeat blocks unrolled, and ReadIn walks that list. For each command
 * ReadIn reports through the message callback and then drives RoboMovement over the given port at
 * 9600 baud. Start connects and Stop disconnects, and an exception thrown while connected closes
 * the port before it is rethrown.
 */
using CALREFEN.Common.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tool.TestCenter.Core.Robot.Braccio
{
	public class ScriptInterpreter
	{
		public string PathOfFile { get; private set; }
		/// <summary>
		/// Text after this character is dropped before arguments are parsed; if it is never set it
		/// is '\0', so lines are normally kept whole.
		/// </summary>
		public char CommentChar { get; set; }
		private RoboMovement Robo { get; set; }
		private Action<string, string[]> _message;
		private string _comPort;

		public ScriptInterpreter(
			string pathOfFile,
			string comPort,
			Action<string, string[]> message)
		{
			_comPort = comPort;
			_message = message;
			//Check if file exists
			if (!CalrefenFile.Exists(pathOfFile))
				throw new ArgumentException("Given File does not exist!");

			//Check File Extension
			if (Path.GetExtension(pathOfFile) != ".rbd")
				throw new ArgumentException(Path.GetExtension(pathOfFile) + " not a valid file extension. Please use .rbd");

			PathOfFile = pathOfFile;
			Robo = new RoboMovement();
		}
		public bool ReadIn()
		{
			var connected = false;
			try
			{
			foreach (var line in this.Compile())
			{
				// The prefix tests below use the raw line and are case-sensitive, unlike Compile;
				// lines that match none of them, such as blank ones, are skipped.
				var cleanedString = line.Split(CommentChar)[0];
				if (line.StartsWith("Start"))
				{
					_message("RobotControlConnect", null);
					Console.WriteLine("Connect");
					Robo.Connect(_comPort, 9600);
					connected = true;
				}
				else if (line.StartsWith("Stop"))
				{
					_message("RobotControlDisconnect", null);
					Console.WriteLine("Disconnect");
					Robo.Disconnect();
					connected = false;
				}
				else if (line.StartsWith("Motor"))
				{
					Console.WriteLine("Move motor");
					// For example, "Motor(2, 90)" is sent as ("M2", 90).
					KeyValuePair<string, int> motor = ParseMotorPosition(cleanedString);
					_message("MoveMotor", new[] { motor.Key.ToString(), motor.Value.ToString() });
					Robo.MoveMotor(motor.Key, motor.Value);
				}
				else if (line.StartsWith("Move"))
				{
					Console.WriteLine("Move To Position");
					int[] positions = ParseMovePosition(cleanedString);
					string[] motors = new[] { positions[0].ToString(), positions[1].ToString(), positions[2].ToString()
						, positions[3].ToString(), positions[4].ToString(), positions[5].ToString() };
					_message("MoveToPosition", motors);
					Robo.MoveToPosition(positions[0], positions[1], positions[2],
						positions[3], positions[4], positions[5]);
				}
				else if (line.StartsWith("Safety"))
				{
					Console.WriteLine("Safety Position");
					_message("SafetyPosition", null);
					Robo.GoToSafetyPosition();
				}
				else if (line.StartsWith("Open"))
				{
					_message("OpenGripper", null);
					Console.WriteLine("Open Gripper");
					Robo.OpenGripper();
				}
				else if (line.StartsWith("Close"))
				{
					Console.WriteLine("Close Gripper");
					_message("CloseGripper", null);
					Robo.CloseGripper();
				}
			}
			}
			catch
			{
				// Closes the port only when a Start has opened it and no Stop has closed it since.
				if (connected)
					Robo.Disconnect();
				throw;
			}
			return true;
		}
		/// <summary>
		/// For example, "Move(90, 45, 180, 180, 90, 10)" yields those six ints; values after the
		/// sixth are ignored, and a non-number throws from Convert.ToInt32.
		/// </summary>
		public static int[] ParseMovePosition(string data)
		{
			//Split the string at the brackets; the values are in between the brackets and the last element,
			//after this split is needed to trim the values before processing
			var splittedMotors = data.Split('(')[1]
				.Split(')')[0]
				.Split(',')
				.Select(c => c.Trim()).ToArray();
			if (splittedMotors.Length < 6)
				throw new FormatException("Not enough values given");

			var positions = new int[6];
			for (int i = 0; i < 6; i++)
			{
				positions[i] = Convert.ToInt32(splittedMotors[i]);
			}
			return positions;
		}

		public static KeyValuePair<string, int> ParseMotorPosition(string data)
		{
			var cleanedString = data.Split('(')[1]
				.Split(')')[0]
				.Split(',')
				.Select(c => c.Trim()).ToArray();
			var motorString = cleanedString[0];
			// The pattern is not anchored, so it needs only a digit from 1 to 6 at a word end
			// somewhere in the text; "2" and "m2" both become "M2" below.
			var rgx = new Regex(@"M?[1-6]\b");
			if (rgx.IsMatch(motorString.ToUpper()))
			{
				if (!motorString.ToUpper().StartsWith("M")) motorString = "M" + motorString;
				if (motorString.StartsWith("m")) motorString = motorString.ToUpper();
			}
			else
			{
				throw new ArgumentException(motorString + " is not valid motor");
			}
			var position = Convert.ToInt32(cleanedString[1]);

			return new KeyValuePair<string, int>(motorString, position);
		}
		/// <summary>
		/// Reads up to the first Stop line and unrolls Repeat blocks, so nested blocks multiply:
		/// Repeat 2 around Repeat 3 around one Open yields six Open lines.
		/// </summary>
		public List<string> Compile()
		{
			var newList = new List<string>();
			int repeatCounter = 0;
			var stopIsCalled = false;

			using (var sr = new StreamReader(PathOfFile))
			{
				var loopList = new Dictionary<int, List<string>>();
				//Check if first command line is "Start"
				var firstLine = sr.ReadLine();
				//Check comments
				while (firstLine.StartsWith(";"))
					firstLine = sr.ReadLine();

				// Lines starting with ';' are skipped first, and the first real line must begin
				// with Start in any case; with an empty file ReadLine returns null and StartsWith
				// throws.
				if (!firstLine.ToUpper().Trim().StartsWith("START"))
					throw new Exception("Script not starting with Start! Please correct");

				newList.Add(firstLine);
				while (!sr.EndOfStream)
				{
					var line = sr.ReadLine();

					//check for repeat and save repeat
					if (line.ToUpper().StartsWith("REPEAT"))
					{
						repeatCounter++;
						var numberOfRepeats = line.Split(' ')[1];
						// The count is kept as text in the first slot of this depth's list and is
						// parsed only at End Repeat.
						loopList[repeatCounter] = new List<string>() { numberOfRepeats };
					}
					else if (line.ToUpper().StartsWith("END REPEAT"))
					{
						var numberOfRepeats = int.Parse(loopList[repeatCounter][0]);
						// An inner block unrolls into its enclosing block's list, which is
						// unrolled in turn later; the outermost block goes straight into newList.
						var target = repeatCounter > 1 ? loopList[repeatCounter - 1] : newList;
						for (int i = 0; i < numberOfRepeats; i++)
						{
							foreach (var command in loopList[repeatCounter].Skip(1))
							{
								target.Add(command);
							}
						}
						loopList.Remove(repeatCounter);
						repeatCounter--;
					}
					else if (!line.Trim().StartsWith(";"))
					{
						if (repeatCounter < 1)
							newList.Add(line);
						else
							loopList[repeatCounter].Add(line);
					}

					//Check for Stop
					//Do it here in the compile function to save performance.
					if (line.ToUpper().StartsWith("STOP"))
					{
						stopIsCalled = true;
						break;
					}
				}
				if (repeatCounter != 0)
					throw new Exception("Error in Loops");
				if (!stopIsCalled)
					throw new Exception("Script has no Stop; please correct");
			}

			return newList;
		}
	}
}
