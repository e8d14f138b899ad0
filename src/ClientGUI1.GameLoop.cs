/*
 * Runs the game's worker loop and the board rules it needs. Game calls InitGameData, then loops
 * while WorkerAlive, switching on Phase: timed interlude screens, each pass of live play,
 * high-score checking and saving, and the start of each new dungeon through NewLevel. Many waits
 * give up early once Phase no longer holds the value that step set. NewLevel, CheckHiScore and
 * FreeWay read and write the shared Player, Monster, HiScore and gameBoard state. GetDir and
 * GetAngle turn a pair of points into a direction number or an angle taken from dirz.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Tribes
{
	public partial class ClientGUI1 : System.Windows.Forms.Form
	{
		public void NewLevel()
		{

			if (TEST > 0)
			{
				this.Report("NewLevel:" + (this.Dungeon + 1));
			}

			// From dungeon 15 on, each new level adds one monster until MonsterMax reaches
			// MonsterTotal.
			if (this.Dungeon > 14)
			{
				if (++this.MonsterMax > this.MonsterTotal)
				{
					this.MonsterMax = this.MonsterTotal;
				}
			}

			int i;
			ClientGUI1.MonsterTyp monster;
			bool placed;
			int tries;
			int j;
			ClientGUI1.MonsterTyp other;

			for (i = 0; i < this.MonsterMax; i++)
			{
				monster = (ClientGUI1.MonsterTyp)this.Monster[i];
				placed = false;
				tries = 0;
				// Draws random positions until no earlier monster shares the same 2x2 block. For
				// example, (5,3) and (4,2) both fall in block (2,1), so the second draw is
				// rejected. Attempts 1 to 998 are checked; the 999th is accepted even if it
				// collides, so the loop always ends.
				while (!placed)
				{
					monster.x = this.RandNext(2, 12);
					monster.y = this.RandNext(2, 7);
					placed = true;
					if (++tries < 999)
					{
						for (j = 0; j < i; j++)
						{
							other = (ClientGUI1.MonsterTyp)this.Monster[j];
							if (monster.x / 2 == other.x / 2 && monster.y / 2 == other.y / 2)
							{
								placed = false;
							}
						}
					}
				}
				// Every monster restarts with no movement, mode 0, type 0 and direction 3.
				monster.dx = 0;
				monster.dy = 0;
				monster.fmode = 0;
				monster.Modus = 0;
				monster.Typ = 0;
				monster.dir = 3;
				monster.StealthCtr = 0;
				this.Monster[i] = monster;
			}

			this.Burwor = 6;
			this.Garwor = 0;
			this.Tohrwor = 0;
			this.MonsterStep = 1;
			this.MonsterRound = 8;
			this.MonsterCtr = 0;
			this.Round = 0;

			this.bWorluk = false;
			// Both aggro values restart from the same SuperAggro-derived base, 100 times
			// SuperAggro.
			this.WorlukAggro = this.SuperAggro * 100;
			this.WorlukSound = -1;

			this.bWizard = false;
			this.WizardAggro = this.SuperAggro * 100;

			this.iDoubleScore = 0;

			this.bWorlord = false;

			this.bEscaped = false;

			RandomDungeon();

			// With one player, the second player's start area gets fixed tiles so it is not left
			// empty.
			if (this.PlayerMax == 1)
			{
				this.gameBoard[1, 6].Middle = ClientGUI1.TileIndex.Stern1;
				this.gameBoard[1, 7].Middle = ClientGUI1.TileIndex.Stern1;
				this.gameBoard[2, 7].Middle = ClientGUI1.TileIndex.Stern1;
				this.gameBoard[2, 7].Ground = ClientGUI1.TileIndex.Stern2;
				this.gameBoard[2, 6].Ground = ClientGUI1.TileIndex.Free2;
			}

			ClientGUI1.PlayerTyp player = (ClientGUI1.PlayerTyp)this.Player[0];
			player.x = 12;
			player.y = 7;
			player.dx = 0;
			player.dy = 0;
			player.fmode = 0;
			player.dir = 4;
			// Modus 5 survives a level change. Any other mode is reset to 0.
			if (player.Modus != 5)
			{
				player.Modus = 0;
			}
			player.dir2 = -1;
			player.ShotSound = -1;
			player.CountDown = 0;
			// Dungeons 3, 12 and 19 give one extra life, but only to players who still have one.
			if (this.Dungeon == 3 || this.Dungeon == 12 || this.Dungeon == 19)
			{
				if (player.Live > 0)
				{
					player.Live = player.Live + 1;
				}
			}

			// Remaining lives are drawn as marker tiles next to the start position. For example,
			// Live = 3 sets (13,6), (13,7) and (12,7). With no lives left, the start tile gets
			// different ground tiles instead.
			if (player.Live > 4)
			{
				this.gameBoard[13, 4].Middle = ClientGUI1.TileIndex.PfeilLauf1_v;
			}
			if (player.Live > 3)
			{
				this.gameBoard[13, 5].Middle = ClientGUI1.TileIndex.PfeilLauf1_v;
			}
			if (player.Live > 2)
			{
				this.gameBoard[13, 6].Middle = ClientGUI1.TileIndex.PfeilLauf1_v;
			}
			if (player.Live > 1)
			{
				this.gameBoard[13, 7].Middle = ClientGUI1.TileIndex.PfeilLauf1_v;
			}

			if (player.Live > 0)
			{
				this.gameBoard[12, 7].Middle = ClientGUI1.TileIndex.PfeilLauf1_v;
			}
			else
			{
				this.gameBoard[12, 7].Ground = ClientGUI1.TileIndex.Stern2;
				this.gameBoard[12, 6].Ground = ClientGUI1.TileIndex.Free1;
			}

			this.Player[0] = player;

			// Players 2 to 4 go through the same reset with their own corners and directions.
			// Players 1 and 2 show up to five markers, players 3 and 4 up to four.
			if (this.PlayerMax >= 2)
			{
				player = (ClientGUI1.PlayerTyp)this.Player[1];
				player.x = 2;
				player.y = 7;
				player.dx = 0;
				player.dy = 0;
				player.fmode = 0;
				player.dir = 1;
				if (player.Modus != 5)
				{
					player.Modus = 0;
				}
				player.dir2 = -1;
				player.ShotSound = -1;
				player.CountDown = 0;
				if (this.Dungeon == 3 || this.Dungeon == 12 || this.Dungeon == 19)
				{
					if (player.Live > 0)
					{
						player.Live = player.Live + 1;
					}
				}

				if (player.Live > 0)
				{
					this.gameBoard[2, 7].Middle = ClientGUI1.TileIndex.PfeilLauf1_h;
				}
				else
				{
					this.gameBoard[2, 7].Ground = ClientGUI1.TileIndex.Stern2;
					this.gameBoard[2, 6].Ground = ClientGUI1.TileIndex.Free2;
				}

				if (player.Live > 1)
				{
					this.gameBoard[1, 7].Middle = ClientGUI1.TileIndex.PfeilLauf1_h;
				}
				if (player.Live > 2)
				{
					this.gameBoard[1, 6].Middle = ClientGUI1.TileIndex.PfeilLauf1_h;
				}
				if (player.Live > 3)
				{
					this.gameBoard[1, 5].Middle = ClientGUI1.TileIndex.PfeilLauf1_h;
				}
				if (player.Live > 4)
				{
					this.gameBoard[1, 4].Middle = ClientGUI1.TileIndex.PfeilLauf1_h;
				}

				this.Player[1] = player;
			}

			if (this.PlayerMax >= 3)
			{
				player = (ClientGUI1.PlayerTyp)this.Player[2];
				player.x = 2;
				player.y = 0;
				player.dx = 0;
				player.dy = 0;
				player.fmode = 0;
				player.dir = 1;
				if (player.Modus != 5)
				{
					player.Modus = 0;
				}
				player.dir2 = -1;
				player.ShotSound = -1;
				player.CountDown = 0;
				if (this.Dungeon == 3 || this.Dungeon == 12 || this.Dungeon == 19)
				{
					if (player.Live > 0)
					{
						player.Live = player.Live + 1;
					}
				}

				if (player.Live > 0)
				{
					this.gameBoard[2, 0].Middle = (ClientGUI1.TileIndex)380;
				}
				else
				{
					this.gameBoard[2, 0].Ground = ClientGUI1.TileIndex.Stern2;
					this.gameBoard[2, 1].Ground = ClientGUI1.TileIndex.Free3;
				}

				if (player.Live > 1)
				{
					this.gameBoard[1, 0].Middle = (ClientGUI1.TileIndex)380;
				}
				if (player.Live > 2)
				{
					this.gameBoard[1, 1].Middle = (ClientGUI1.TileIndex)380;
				}
				if (player.Live > 3)
				{
					this.gameBoard[1, 2].Middle = (ClientGUI1.TileIndex)380;
				}

				this.Player[2] = player;
			}

			if (this.PlayerMax >= 4)
			{
				player = (ClientGUI1.PlayerTyp)this.Player[3];
				player.x = 12;
				player.y = 0;
				player.dx = 0;
				player.dy = 0;
				player.fmode = 0;
				player.dir = 4;
				if (player.Modus != 5)
				{
					player.Modus = 0;
				}
				player.dir2 = -1;
				player.ShotSound = -1;
				player.CountDown = 0;
				if (this.Dungeon == 3 || this.Dungeon == 12 || this.Dungeon == 19)
				{
					if (player.Live > 0)
					{
						player.Live = player.Live + 1;
					}
				}

				if (player.Live > 3)
				{
					this.gameBoard[13, 2].Middle = (ClientGUI1.TileIndex)352;
				}
				if (player.Live > 2)
				{
					this.gameBoard[13, 1].Middle = (ClientGUI1.TileIndex)352;
				}
				if (player.Live > 1)
				{
					this.gameBoard[13, 0].Middle = (ClientGUI1.TileIndex)352;
				}

				if (player.Live > 0)
				{
					this.gameBoard[12, 0].Middle = (ClientGUI1.TileIndex)352;
				}
				else
				{
					this.gameBoard[12, 0].Ground = ClientGUI1.TileIndex.Stern2;
					this.gameBoard[12, 1].Ground = ClientGUI1.TileIndex.Free4;
				}

				this.Player[3] = player;
			}

			this.bFastest = false;

			return;
		}

		/// <summary>
		/// Returns one of the four values 0, 2, 4 or 6, or -1 if the points are equal. The vertical
		/// tests run last, so they override a horizontal result. For example, (0,0) to (3,-1) gives
		/// 0, not 2.
		/// </summary>
		private int GetDir4(int x1, int y1, int x2, int y2)
		{
			int dir = -1;

			if (x2 < x1)
			{
				dir = 6;
			}
			if (x2 > x1)
			{
				dir = 2;
			}
			if (y2 < y1)
			{
				dir = 0;
			}
			if (y2 > y1)
			{
				dir = 4;
			}

			return dir;
		}

		/// <summary>
		/// Eight-way version of GetDir4: 0 for smaller y, then 1 to 7 going through larger x (2),
		/// larger y (4) and smaller x (6). A vertical offset turns the horizontal result into a
		/// diagonal. For example, (5,5) to (7,3) first gives 2, then 1. Equal points return -1.
		/// </summary>
		public int GetDir(int x1, int y1, int x2, int y2)
		{
			int dir = -1;

			if (x2 < x1)
			{
				dir = 6;
			}
			if (x2 > x1)
			{
				dir = 2;
			}
			if (y2 < y1)
			{
				int horizontal = dir;
				switch (horizontal)
				{
					case 2:
						{
							dir = 1;
							break;
						}
					case 6:
						{
							dir = 7;
							break;
						}
					default:
						{
							dir = 0;
							break;
						}
				}
			}
			if (y2 > y1)
			{
				int horizontalDown = dir;
				switch (horizontalDown)
				{
					case 2:
						{
							dir = 3;
							break;
						}
					case 6:
						{
							dir = 5;
							break;
						}
					default:
						{
							dir = 4;
							break;
						}
				}
			}

			return dir;
		}

		/// <summary>
		/// Starts from the eight-way direction as in GetDir and moves dirz of that direction by a
		/// fraction of pi/4 set by the dy/dx ratio. For example, direction 1 with dx=4 and dy=2
		/// gives dirz[1] - 0.5*pi/4. Pure horizontal or vertical offsets keep the -1 marker and
		/// fall back to dirz[dir]. Equal points give dirz[0], because dir starts at 0 here.
		/// </summary>
		public float GetAngle(int x1, int y1, int x2, int y2)
		{
			float angle = -1f;
			float dx = System.Math.Abs(x1 - x2);
			float dy = System.Math.Abs(y1 - y2);
			int dir = 0;

			if (x2 < x1)
			{
				dir = 6;
			}
			if (x2 > x1)
			{
				dir = 2;
			}
			if (y2 < y1)
			{
				int horizontal = dir;
				switch (horizontal)
				{
					case 2:
						{
							dir = 1;
							if (dx == dy)
							{
								angle = this.dirz[dir] + 0.7853982f;
							}
							else
							{
								if (dx > dy)
								{
									angle = this.dirz[dir] - dy / dx * 0.25f * 3.14159274f;
								}
								else
								{
									if (dx < dy)
									{
										angle = this.dirz[dir - 1] - dx / dy * 0.25f * 3.14159274f;
									}
								}
							}
							break;
						}
					case 6:
						{
							dir = 7;
							if (dx == dy)
							{
								angle = this.dirz[dir];
							}
							else
							{
								if (dx > dy)
								{
									angle = this.dirz[dir] + dy / dx * 0.25f * 3.14159274f;
								}
								else
								{
									if (dx < dy)
									{
										angle = this.dirz[0] + dx / dy * 0.25f * 3.14159274f;
									}
								}
							}
							break;
						}
					default:
						{
							dir = 0;
							break;
						}
				}
			}
			if (y2 > y1)
			{
				int horizontalDown = dir;
				switch (horizontalDown)
				{
					case 2:
						{
							dir = 3;
							if (dx == dy)
							{
								angle = this.dirz[dir] + 0.7853982f;
							}
							else
							{
								if (dx > dy)
								{
									angle = this.dirz[dir] - dy / dx * 0.25f * 3.14159274f;
								}
								else
								{
									if (dx < dy)
									{
										angle = this.dirz[dir - 1] - dx / dy * 0.25f * 3.14159274f;
									}
								}
							}
							break;
						}
					case 6:
						{
							dir = 5;
							if (dx == dy)
							{
								angle = this.dirz[dir];
							}
							else
							{
								if (dx > dy)
								{
									angle = this.dirz[dir] - dy / dx * 0.25f * 3.14159274f;
								}
								else
								{
									if (dx < dy)
									{
										angle = this.dirz[dir - 1] + dx / dy * 0.25f * 3.14159274f;
									}
								}
							}
							break;
						}
					default:
						{
							dir = 4;
							break;
						}
				}
			}
			// Covers straight-line cases where no branch above set an angle.
			if (angle == -1f)
			{
				angle = this.dirz[dir];
			}

			return angle;
		}

		/// <summary>
		/// Finds the smallest Manhattan distance from (x,y) to any player, capped at 20, and passes
		/// 4 minus that distance on. For example, a nearest player 3 steps away gives 1, and no
		/// player within 20 gives -16.
		/// </summary>
		private int PlayFightSound(int x, int y, int nr)
		{
			int distance = 20;

			for (int i = 0; i < this.PlayerMax; i++)
			{
				ClientGUI1.PlayerTyp player = (ClientGUI1.PlayerTyp)this.Player[i];
				if (System.Math.Abs(x - player.x) + System.Math.Abs(y - player.y) < distance)
				{
					distance = System.Math.Abs(x - player.x) + System.Math.Abs(y - player.y);
				}
			}

			return ClientGUI1.PlayFrequencySound(x, 4 - distance, nr, 48000);
		}

		/// <summary>
		/// Rows 0 to 4 are the local table. Rows from 5 on are filled here with world scores, so
		/// HiScore needs at least one spare row per player past row 4. Returns true if any player's
		/// score was written in.
		/// </summary>
		public bool CheckHiScore()
		{
			bool changed = false;
			this.RowMax = 5;

			for (int p = 0; p < this.PlayerMax; p++)
			{
				ClientGUI1.PlayerTyp player = (ClientGUI1.PlayerTyp)this.Player[p];

				bool found = false;
				// For each player, copies at most one world score: the first that lies between the
				// player's score and the local fifth place. That score goes into the next spare
				// row, which then takes part in the insertion below.
				if (this.bInternetHiScoreLoaded)
				{
					for (int w = 0; w < 24; w++)
					{
						if (!found)
						{
							ClientGUI1.HiScoreTyp worldHiScore = (ClientGUI1.HiScoreTyp)this.WorldHiScore[w];
							ClientGUI1.HiScoreTyp lowest = (ClientGUI1.HiScoreTyp)this.HiScore[4];

							if (player.Score > worldHiScore.Score && player.Score < lowest.Score)
							{
								ClientGUI1.HiScoreTyp row = (ClientGUI1.HiScoreTyp)this.HiScore[this.RowMax];
								row.Score = worldHiScore.Score;
								this.HiScore[this.RowMax] = row;
								this.RowMax++;
								found = true;
							}
						}
					}
				}

				found = false;
				// Takes the first row the player beats. The shift only moves rows 4 down to i+1,
				// so the old fifth place is dropped and spare rows are never moved. The -1
				// characters mark a name still to be entered, which phase 15 waits on.
				for (int i = 0; i < this.RowMax; i++)
				{
					if (!found)
					{
						ClientGUI1.HiScoreTyp entry = (ClientGUI1.HiScoreTyp)this.HiScore[i];
						if (player.Score > entry.Score)
						{
							found = true;

							for (int j = 4; j > i; j--)
							{
								this.HiScore[j] = this.HiScore[j - 1];
							}
							entry.Score = player.Score;
							entry.Char1 = -1;
							entry.Char2 = -1;
							entry.Char3 = -1;
							this.HiScore[i] = entry;
							changed = true;
							// Earlier players' rows moved down with the shift; a row pushed off
							// row 4 leaves its player without one.
							for (int q = 0; q < p; q++)
							{
								ClientGUI1.PlayerTyp earlier = (ClientGUI1.PlayerTyp)this.Player[q];
								if (earlier.HiScoreRank >= i && earlier.HiScoreRank <= 4)
								{
									earlier.HiScoreRank = earlier.HiScoreRank < 4 ? earlier.HiScoreRank + 1 : -1;
									this.Player[q] = earlier;
								}
							}
							player.HiScoreRank = i;
							player.HiScorePos = 0;
							player.HiScoreValue = 0;
							this.Player[p] = player;
						}
					}
				}

				if (TEST > 0)
				{
					this.Report("CheckHiScore" + (p + 1) + " " + player.HiScoreRank);
				}
			}

			return changed;
		}

		public void Game()
		{
			// Only ArgumentNullException is caught. It ends the loop and the method, and any other
			// exception is not handled here.
			try
			{
				if (this.TEST > 0)
				{
					this.Report("-WOR Thread started.");
				}

				if (this.TEST > 0)
				{
					this.Report("- TestModus:" + this.TEST);
				}

				this.InitGameData();
				Thread.Sleep(100);

				while (this.WorkerAlive)
				{
					int counter;
					int monsterCounter;

					switch (this.Phase)
					{
						case 2:

							// Steps 2, 3 and 4 chain into each other. Each shows for about five
							// seconds (counter reaches 6 after five 1-second sleeps), then waits
							// as long as bPause is set.
							this.Phase = 3;
							this.RowMax = 5;
							if (this.Phase == 3 && this.RandNext(4) == 0 && !this.bGameOver)
							{
								ClientGUI1.PlayLobbySound(15);
							}

							if (this.TEST > 0)
							{
								this.Report("Phase 3: Hi Score");
							}

							counter = 0;

							while (this.WorkerAlive)
							{
								if (++counter >= 6)
								{
									break;
								}
								if (this.Phase != 3)
								{
									break;
								}
								Thread.Sleep(1000);
							}

							while (this.WorkerAlive)
							{
								if (!this.bPause)
								{
									break;
								}
								Thread.Sleep(1000);
							}
							break;

						// Together with step 16 and the steps after it, this forms the cycle 2, 3,
						// 4, 16, 17, 18 (or straight to 2) and back to 2.
						case 3:

							this.Phase = 4;

							if (this.RandNext(6) == 0)
							{
								ClientGUI1.PlayLobbySound(5);
							}

							if (this.TEST > 0)
							{
								this.Report("Phase 4: Monsters");
							}

							monsterCounter = 0;

							while (this.WorkerAlive)
							{
								if (++monsterCounter >= 6)
								{
									break;
								}
								if (this.Phase != 4)
								{
									break;
								}
								Thread.Sleep(1000);
							}

							while (this.WorkerAlive)
							{
								if (!this.bPause)
								{
									break;
								}
								Thread.Sleep(1000);
							}
							break;

						case 4:
							
								// After a game over, shows step 5 for about four seconds. It moves
								// on to 16 only if Phase is still 5.
								if (this.bGameOver)
								{
									if (this.RandNext(3) == 0)
									{
										ClientGUI1.PlayLobbySound(this.RandNext(25));
									}

									this.Phase = 5;
									if (this.TEST > 0)
									{
										this.Report("Phase 5: Last Game");
									}

									int lastGameCounter = 0;

									while (this.WorkerAlive)
									{
										if (++lastGameCounter >= 5)
										{
											break;
										}
										if (this.Phase != 5)
										{
											break;
										}
										Thread.Sleep(1000);
									}

									while (this.WorkerAlive)
									{
										if (!this.bPause)
										{
											break;
										}
										Thread.Sleep(1000);
									}

									if (this.Phase == 5)
									{
										this.Phase = 16;
									}
								}
								else
								{
									this.Phase = 16;
								}

							break;

						case 6:

							if (this.TEST > 0)
							{
								this.Report("Phase 6: get Ready Hi Score");
							}

							Thread.Sleep(1000);
							ClientGUI1.PlayLobbySound(0);
							this.Phase = 7;
							break;

						case 7:
							if (this.TEST > 0)
							{
								this.Report("Phase 7: get Ready");
							}

							// Two 1-second sleeps, since ++readyCounter < 3 allows two passes.
							int readyCounter = 0;
							while (this.WorkerAlive && ++readyCounter < 3)
							{
								Thread.Sleep(1000);
							}
							this.Phase = 8;
							break;

						case 8:

							if (this.TEST > 0)
							{
								this.Report("Phase 8: get Ready Go");
							}

							int goCounter = 0;

							while (this.WorkerAlive && ++goCounter < 3)
							{
								Thread.Sleep(1000);
							}

							if (this.TEST > 0)
							{
								this.Report("Phase 10: RUN " + this.PlayerMax + " Player");
							}

							// Phase is set to 10 before NewGame runs, so the next loop pass runs a
							// game round.
							this.Phase = 10;
							this.NewGame();
							break;

						case 9:

							if (this.TEST > 0)
							{
								this.Report("Phase 9: Game Over");
							}

							// Two waits of up to 64 and 60 ticks of 50 ms (about 3.2 s and 3 s)
							// that keep reading input and end early if Phase changes.
							int waitTicks = 64;

							while (this.WorkerAlive && --waitTicks >= 0 && this.Phase == 9)
							{
								Thread.Sleep(50);
								this.ReadInterludeInput();
							}

							ClientGUI1.PlayLobbySound(0);
							waitTicks = 60;

							while (this.WorkerAlive && --waitTicks >= 0 && this.Phase == 9)
							{
								Thread.Sleep(50);
								this.ReadInterludeInput();
							}

							// Because of short-circuit evaluation, CheckHiScore only runs when
							// neither cheat nor death-match is set. Only then can the table
							// change.
							if (this.bHighScoreCheated || this.bDeathMatch || !this.CheckHiScore())
							{
								this.Phase = 2;
							}
							else
							{
								this.Phase = 15;
								ClientGUI1.PlayLoopSound(10, 5, 24);
							}
							break;

						case 10:
							//Run Game ROUND

							this.Round++;
							if (this.Round % 4 == 0)
							{
								this.WorkPlayers();
							}
							if (this.Round % 4 == 0)
							{
								this.WorkLaser();
							}

							this.WorkMonsters();
							Thread.Sleep(5);

							break;

						case 11:

							if (TEST > 0)
							{
								Report("Phase 11: get Ready");
							}

							ClientGUI1.PlayLobbySound(0);
							// 40 ticks of 50 ms, about two seconds.
							int readyTicks = 40;
							while (WorkerAlive && --readyTicks >= 0 && Phase == 11)
							{
								System.Threading.Thread.Sleep(50);
								ReadInterludeInput();
							}
							Phase = 12;
							break;

						case 12:

							if (TEST > 0)
							{
								this.Report("Phase 12: get Ready go");
							}

							int goTicks = 40;
							while (this.WorkerAlive && --goTicks >= 0 && this.Phase == 12)
							{
								Thread.Sleep(50);
								this.ReadInterludeInput();
							}

							// Clamped so that after the last dungeon the highest index keeps being
							// played.
							this.Dungeon++;

							if (this.Dungeon >= this.MAXDUNGEON)
							{
								this.Dungeon = this.MAXDUNGEON - 1;
							}
							this.NewLevel();

							// The fetch thread starts only the first time dungeon 5 is reached.
							// bInternetHiScore is not reset here, and the hint flag is cleared for
							// every other level.
							if (this.Dungeon == 5 && !this.bInternetHiScore)
							{
								this.bInternetHiScore = true;
								this.bInternetHiScoreHint = true;
								this.LobbyThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.LobbyLooker));
								this.LobbyThread.Name = "Get HiScore Thread";
								this.LobbyThread.IsBackground = true;
								this.LobbyThread.Start();
							}
							else
							{
								this.bInternetHiScoreHint = false;
							}

							// A double-score screen (step 13, about four seconds of 50 ms ticks)
							// comes before play on these dungeons or right after the fetch starts.
							// Otherwise play resumes at once.
							if (this.bDSD || this.Dungeon == 3 || this.Dungeon == 12 || this.bInternetHiScoreHint)
							{
								this.Phase = 13;
							}
							else
							{
								this.Phase = 10;
							}
							break;

						case 13:

							if (this.TEST > 0)
							{
								this.Report("Phase 13: Double Score Dungeon");
							}

							ClientGUI1.PlayLobbySound(18);
							int doubleTicks = 80;
							while (this.WorkerAlive && --doubleTicks >= 0 && this.Phase == 13)
							{
								Thread.Sleep(50);
								this.ReadInterludeInput();
							}
							this.Phase = 10;
							break;

						// Polls every 50 ms until each player holding a rank has a third character
						// (Char3 >= 0) in their row.
						case 15:
							this.ReadHiScoreInput();
							bool allEntered = true;

							for (int p = 0; p < this.PlayerMax; p++)
							{
								ClientGUI1.PlayerTyp player = (ClientGUI1.PlayerTyp)this.Player[p];

								if (player.HiScoreRank >= 0)
								{
									ClientGUI1.HiScoreTyp entry = (ClientGUI1.HiScoreTyp)this.HiScore[player.HiScoreRank];

									if (entry.Char3 < 0)
									{
										allEntered = false;
									}
								}
							}

							if (allEntered)
							{
								string fileName = "HallOfFame.txt";
								try
								{
									StringEncryption stringEncryption = new StringEncryption();
									// FileMode.Create replaces the file each time. Each of the
									// five local rows is written as Score;Char1;Char2;Char3,
									// passed through EnCodeString.
									System.IO.FileStream fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
									System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fileStream, System.Text.Encoding.Default);

									for (int i = 0; i < 5; i++)
									{
										ClientGUI1.HiScoreTyp hiScore = (ClientGUI1.HiScoreTyp)this.HiScore[i];

										string line = hiScore.Score + ";" + hiScore.Char1 + ";" + hiScore.Char2 + ";" + hiScore.Char3 + "\n";
										if (this.TEST > 0)
										{
											this.Report(line);
										}
										string encoded = stringEncryption.EnCodeString(line);
										streamWriter.WriteLine(encoded);
									}
									streamWriter.Flush();
									streamWriter.Close();
								}
								catch (System.Exception ex)
								{
									if (this.TEST > 0)
									{
										this.Report("Error saving " + fileName + " " + ex.Message);
									}
								}

								if (this.bInternetHiScoreLoaded)
								{
									// Unlike the fetch thread, this thread is not marked as a
									// background thread, so the process keeps running until it
									// finishes.
									this.LobbyThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.LobbyAdder));
									this.LobbyThread.Name = "Add HiScore Thread";
									this.LobbyThread.Start();
								}

								Thread.Sleep(1000);
								ClientGUI1.StopSound(24);

								if (this.bInternetHiScoreLoaded)
								{
									this.Phase = 18;
								}
								else
								{
									this.Phase = 2;
								}
							}
							else
							{
								Thread.Sleep(50);
							}
							break;

						case 16:

							if (this.TEST > 0)
							{
								this.Report("Phase 16: Title Intro");
							}

							// Up to 39 passes of 100 ms. Half the time, or when bStart is set, the
							// colours cycle through four values (blink % 4), on the form only when
							// bFull is not set and on the video always.
							int blink = 0;

							if (this.Phase == 16 && !this.bStart && this.RandNext(2) == 0)
							{
								ClientGUI1.PlayLobbySound(14);
							}

							bool bBlink = this.RandNext(2) == 0;

							while (this.WorkerAlive && ++blink < 40 && this.Phase == 16)
							{
								if (bBlink || this.bStart)
								{
									if (!this.bFull)
									{
										switch (blink % 4)
										{
											case 0:
												{
													this.BackColor = System.Drawing.Color.Red;
													break;
												}
											case 1:
												{
													this.BackColor = System.Drawing.Color.DarkGray;
													break;
												}
											case 2:
												{
													this.BackColor = System.Drawing.Color.Blue;
													break;
												}
											case 3:
												{
													this.BackColor = System.Drawing.Color.Yellow;
													break;
												}
										}
									}

									switch (blink % 4)
									{
										case 0:
											{
												ClientGUI1.SetVideoBackColor(255, 0, 0);
												break;
											}
										case 1:
											{
												ClientGUI1.SetVideoBackColor(16, 32, 16);
												break;
											}
										case 2:
											{
												ClientGUI1.SetVideoBackColor(0, 0, 255);
												break;
											}
										case 3:
											{
												ClientGUI1.SetVideoBackColor(255, 255, 0);
												break;
											}
									}
								}

								Thread.Sleep(100);
							}

							// Both backgrounds are set back to black whether or not they blinked.
							this.BackColor = System.Drawing.Color.Black;
							ClientGUI1.SetVideoBackColor(0, 0, 0);

							while (this.WorkerAlive)
							{
								if (!this.bPause)
								{
									break;
								}
								Thread.Sleep(1000);
							}

							this.bStart = false;
							if (this.Phase == 16)
							{
								this.Phase = 17;
							}
							break;

						case 17:

							if (this.TEST > 0)
							{
								this.Report("Phase 17: Help");
							}

							counter = 0;
							if (this.RandNext(4) == 0)
							{
								ClientGUI1.PlayLobbySound(4);
							}
							// About 4.9 seconds: 49 sleeps of 100 ms, or less if Phase changes.
							while (this.WorkerAlive && ++counter < 50)
							{
								if (this.Phase != 17)
								{
									break;
								}
								Thread.Sleep(100);
							}

							while (this.WorkerAlive && this.bPause)
							{
								Thread.Sleep(1000);
							}

							if (this.Phase == 17)
							{
								if (this.bInternetHiScoreLoaded)
								{
									this.Phase = 18;
								}
								else
								{
									this.Phase = 2;
								}
							}
							break;

						case 18:

							if (this.TEST > 0)
							{
								this.Report("Phase 18: IWHS");
							}

							counter = 0;
							if (this.RandNext(2) == 0)
							{
								ClientGUI1.PlayLoopSound(7, 0, 24);
							}
							while (this.WorkerAlive && ++counter < 50)
							{
								if (this.Phase != 18)
								{
									break;
								}
								Thread.Sleep(100);
							}

							while (this.WorkerAlive && this.bPause)
							{
								Thread.Sleep(1000);
							}

							// Stops channel 24 whether or not the loop sound above was started.
							ClientGUI1.StopSound(24);

							if (this.Phase == 18)
							{
								this.Phase = 2;
							}
							break;

					}
				}
			}

			catch (System.ArgumentNullException ex)
			{
				System.ArgumentNullException argumentNullException = ex;
				if (this.TEST > 0)
				{
					this.Report("Exception: " + argumentNullException.Message);
				}
			}

		}

		/// <summary>
		/// Reads the ground tile at (x,y), shifted down by one, and returns 0 if that direction is
		/// blocked and 1 if it is open. Gate tiles return 2 or 3, and some tiles return 4. dir here
		/// uses 0 to 3, not GetDir's 0 to 7 numbering. Cells outside x 0..14 and y 0..6 return 4.
		/// </summary>
		public int FreeWay(int x, int y, int dir, bool bGates)
		{
			int way = 0;

			if (x < 15 && y < 7 && x >= 0 && y >= 0)
			{
				int tile = (int)this.gameBoard[x, y].Ground - 1;
				int index = tile;

				switch (index)
				{
					case 1:
						{
							way = 1;
							break;
						}
					case 2:

						{
							// Cases 2 to 5 block a single direction. Cases 6 to 11 allow two
							// directions, and cases 12 to 15 allow only one.
							if (dir == 0)
							{
								break;
							}

							way = 1;
							break;
						}
					case 3:

						{
							if (dir == 1)
							{
								break;
							}

							way = 1;
							break;
						}
					case 4:

						{
							if (dir == 2)
							{
								break;
							}

							way = 1;
							break;
						}
					case 5:

						{
							if (dir == 3)
							{
								break;
							}

							way = 1;
							break;
						}
					case 6:

						{
							int direction = dir;
							switch (direction)
							{
								case 1:
								case 3:
									{
										way = 1;
										break;
									}
							}
							break;
						}
					case 7:

						{
							int direction = dir;
							switch (direction)
							{
								case 0:
								case 2:
									{
										way = 1;
										break;
									}
							}
							break;
						}
					case 8:

						{
							int direction = dir;
							switch (direction)
							{
								case 2:
								case 3:
									{
										way = 1;
										break;
									}
							}
							break;
						}
					case 9:

						{
							int direction = dir;
							switch (direction)
							{
								case 0:
								case 1:
									{
										way = 1;
										break;
									}
							}
							break;
						}
					case 10:

						{
							int direction = dir;
							switch (direction)
							{
								case 1:
								case 2:
									{
										way = 1;
										break;
									}
							}
							break;
						}
					case 11:

						{
							int direction = dir;
							switch (direction)
							{
								case 0:
								case 3:
									{
										way = 1;
										break;
									}
							}
							break;
						}
					case 12:

						{
							if (dir != 2)
							{
								break;
							}

							way = 1;
							break;
						}
					case 13:

						{
							if (dir != 3)
							{
								break;
							}

							way = 1;
							break;
						}
					case 14:

						{
							if (dir != 0)
							{
								break;
							}

							way = 1;
							break;
						}
					case 15:

						{
							if (dir != 1)
							{
								break;
							}

							way = 1;
							break;
						}
					case 16:

						{
							// With bGates set, this gate and the one 12 columns east are changed
							// to ground 18 and 20. Those now fall into cases 17 and 19, so both
							// return 4 until something else restores them. ReopenTimer is set to
							// 480. The two gates must therefore lie exactly 12 columns apart.
							way = 2;
							if (bGates)
							{
								this.gameBoard[x, y].Ground = (ClientGUI1.TileIndex)18;
								this.gameBoard[x + 12, y].Ground = (ClientGUI1.TileIndex)20;

								if (this.TEST > 0)
								{
									this.Report("WestGate");
								}

								this.ReopenTimer = 480;
							}
							break;
						}
					case 17:

						{
							way = 4;
							break;
						}
					case 18:

						{
							// Mirror of case 16: this tile becomes ground 20 and the tile 12
							// columns west becomes 18, so both then return 4.
							way = 3;
							if (bGates)
							{
								this.gameBoard[x, y].Ground = (ClientGUI1.TileIndex)20;
								this.gameBoard[x - 12, y].Ground = (ClientGUI1.TileIndex)18;

								if (this.TEST > 0)
								{
									this.Report("EastGate");
								}

								this.ReopenTimer = 480;
							}
							break;
						}
					case 19:

						{
							way = 4;
							break;
						}
				}

				return way;
			}

			way = 4;
			if (this.TEST > 0)
			{
				this.Report("Wrong Way");
			}
			return way;
		}
	}
}
