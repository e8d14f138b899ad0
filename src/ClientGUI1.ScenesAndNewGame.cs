/*
 * Builds the tile list for a full-screen scene chosen by a number and draws it, and also sets up
 * players, monsters and the dungeon board for a new game. UpdateScene fills the visibleTiles
 * buffer from a grid of scene tiles. It swaps single cells for other tiles according to game flags
 * and the call counter UpdateCtr, appends score digits, high-score letters and status tiles, then
 * hands the filled entries to ClearTiles, AddTile and FlushTiles in that order. InitGameData
 * creates the Random that both RandNext overloads draw from, along with the Player list that
 * UpdateScene and NewGame read. NewGame resets the first PlayerMax players and the DungeonsDone
 * marks and then calls NewLevel. RandomDungeon uses those marks to pick unused layouts from
 * Dungeons and fills gameBoard from the chosen one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Tribes
{
	public partial class ClientGUI1 : System.Windows.Forms.Form 
	{
	void UpdateScene(int Nr)
	{
		try
		{
			float X1,Y1,Z1;
			int Typ;
			int xx,yy;

			float GridX,GridY;
			// Cell pitch in pixels on screen. Cell positions below are truncated to whole pixels,
			// so with tileWidth 32 and zoomFactor 1.5 the pitch is 48 and column 3 starts at x
			// 144.
			GridX = tileWidth*zoomFactor;
			GridY = tileHeight*zoomFactor;

			// Anzahl der Dungeonbilder
			// The buffer is reallocated only when TotalTiles changes. Every write below indexes it
			// without bounds checks, so the outer catch swallows any overflow, and that frame is
			// skipped.
			if (visibleTiles==null || TotalTiles != visibleTiles.Length)
			{
				visibleTiles = new TileInstance[TotalTiles];
			}

			// Beginn ohne sichtbare Polygone
			int I= 0;

			// Polygon-Bounds updaten
			int RumpfBottom = MAXY;
			// The grid loop covers rows RumpfTop to RumpfBottom minus one. By default that is
			// every row, and scenes 2 and 3 narrow it below.
			int RumpfTop = 0;

			// Phasenbilder
			if (Nr == 2)
			{
				// Scene 2 draws rows 0 to 4 in phase 7, rows 0 to 9 in dungeon 6 without the
				// internet high score, and rows 0 to 6 otherwise.
				if (Phase == 7)
				{
					RumpfBottom = 5;
				}
				else if (Dungeon == 6 && !bInternetHiScore)
				{
					RumpfBottom = 10;
				}
				else
				{
					RumpfBottom = 7;
				}
			}

			if (Nr == 3)
			{
				// With bDSD set, scene 3 draws rows 0 to 6. Without bDSD both bounds are 7, so the
				// grid adds no cells unless dungeon 3, 12 or 19 widens the range to rows 7 and 8.
				RumpfBottom = 7;
				if (!bDSD)
				{
					RumpfTop = 7;
				}
				if (Dungeon == 3 || Dungeon == 12 || Dungeon == 19)
				{
					RumpfBottom = 9;
				}
				if (bInternetHiScoreHint)
				{
					// The hint row is row 9 across all columns, written before the grid so it
					// fills the first MAXX entries of the buffer.
					for (xx = 0; xx < MAXX; xx++)
					{
						yy = 9;
						X1 = (int)(xx * GridX);
						Y1 = (int)(yy * GridY);
						Z1 = 0.0f;
						// Each scene owns a block of 150 tile indexes starting at 450 + 150 * Nr,
						// with 15 indexes per row; for scene 3, column 2 of row 9 gives 450 + 2 +
						// 135 + 450 = 1037.
						Typ = 450 + xx + yy * 15 + 150 * Nr;
						visibleTiles[I].TileIndex = Typ;
						visibleTiles[I].X = X1;
						visibleTiles[I].Y = Y1;
						visibleTiles[I].Z = Z1;
						visibleTiles[I].Color = Color.White;
						I++;
					}
				}
			}

			// UpdateCtr advances once per call and every blinking or animated cell below is
			// derived from it, so their speed depends on how often UpdateScene is called.
			UpdateCtr++;

			for (xx = 0; xx < MAXX; xx++)
			{
				for (yy = RumpfTop; yy < RumpfBottom; yy++)
				{
					X1 = (int)(xx * GridX);
					Y1 = (int)(yy * GridY);
					Z1 = 0.0f;
					// Typ starts as the scene's own tile for this cell; the branches below may
					// replace it, and many of them set it to 0 instead.
					Typ = 450 + xx + yy * 15 + 150 * Nr;

					if (Nr == 1 && Phase != 6 && Phase != 15)        // Phasenbild 1
					{
						// Outside phases 6 and 15, row 8 columns 6 to 9 get index 0 on every call.
						if (yy == 8 && xx == 6)
						{
							Typ = 0;
						}
						else if (yy == 8 && xx == 7)
						{
							Typ = 0;
						}
						else if (yy == 8 && xx == 8)
						{
							Typ = 0;
						}
						else if (yy == 8 && xx == 9)
						{
							Typ = 0;
						}
						else if (UpdateCtr % 80 < 30)
						{
							// For 30 of every 80 calls (counter remainder 0 to 29), row 9 columns
							// 6 to 9 change: to 0 without a joystick, or to 311 to 314 with one.
							// In the other 50 calls they keep the scene tiles; for example, a
							// counter of 110 leaves remainder 30, so that call shows the scene
							// tiles.
							if (JoyStickMax == 0)
							{
								if (yy == 9 && xx == 6)
								{
									Typ = 0;
								}
								else if (yy == 9 && xx == 7)
								{
									Typ = 0;
								}
								else if (yy == 9 && xx == 8)
								{
									Typ = 0;
								}
								else if (yy == 9 && xx == 9)
								{
									Typ = 0;
								}
							}
							else
							{
								if (yy == 9 && xx == 6)
								{
									Typ = 311;
								}
								else if (yy == 9 && xx == 7)
								{
									Typ = 312;
								}
								else if (yy == 9 && xx == 8)
								{
									Typ = 313;
								}
								else if (yy == 9 && xx == 9)
								{
									Typ = 314;
								}
							}
						}
					}
					else if (Nr == 1)      // Phasenbilder 2-5
					{
						// In phases 6 and 15, rows 9 and 10 columns 6 to 9 get index 0 on every
						// call.
						if( yy == 9 && xx == 6)
						{
							Typ = 0;
						}
						else if( yy == 9 && xx == 7)
						{
							Typ = 0;
						}
						else if( yy == 9 && xx == 8)
						{
							Typ = 0;
						}
						else if( yy == 9 && xx == 9)
						{
							Typ = 0;
						}
						else if( yy == 10 && xx == 6)
						{
							Typ = 0;
						}
						else if( yy == 10 && xx == 7)
						{
							Typ = 0;
						}
						else if( yy == 10 && xx == 8)
						{
							Typ = 0;
						}
						else if( yy == 10 && xx == 9)
						{
							Typ = 0;
						}
					}

					// For dungeons 3, 12 and 19, each player owns a 2 by 2 block in rows 7 and 8.
					// The block is set to 0 when that player has no lives left or is not in the
					// game: player 0 uses columns 10 and 11, player 1 columns 3 and 4, and players
					// 2 and 3 columns 1 to 2 and 12 to 13.
					if (Nr == 3 && (Dungeon == 3 || Dungeon == 12 || Dungeon == 19))
					{
						// Player[0] and Player[1] are read for every cell of this scene, so the
						// Player list must hold at least two entries, as InitGameData builds it.
						PlayerTyp pt1 = (PlayerTyp)Player[0];
						if (pt1.Live == 0)
						{
							if (yy == 7 && xx == 10)
							{
								Typ = 0;
							}
							else if (yy == 8 && xx == 10)
							{
								Typ = 0;
							}
							else if (yy == 7 && xx == 11)
							{
								Typ = 0;
							}
							else if (yy == 8 && xx == 11)
							{
								Typ = 0;
							}
						}
						PlayerTyp pt2 = (PlayerTyp)Player[1];
						// Player 1's block is also cleared when PlayerMax is 1, whatever its Live
						// value.
						if (pt2.Live == 0 || PlayerMax == 1)
						{
							if (yy == 7 && xx == 3)
							{
								Typ = 0;
							}
							else if (yy == 8 && xx == 3)
							{
								Typ = 0;
							}
							else if (yy == 7 && xx == 4)
							{
								Typ = 0;
							}
							else if (yy == 8 && xx == 4)
							{
								Typ = 0;
							}
						}
						// InitGameData adds Player[2] and Player[3] only when bQuartett is set, so
						// they are read only then; otherwise both of their blocks are always 0.
						if (bQuartett)
						{
							PlayerTyp pt3 = (PlayerTyp)Player[2];
							if (pt3.Live == 0 || PlayerMax < 3)
							{
								if (yy == 7 && xx == 1)
								{
									Typ = 0;
								}
								else if (yy == 8 && xx == 1)
								{
									Typ = 0;
								}
								else if (yy == 7 && xx == 2)
								{
									Typ = 0;
								}
								else if (yy == 8 && xx == 2)
								{
									Typ = 0;
								}
							}
							PlayerTyp pt4 = (PlayerTyp)Player[3];
							if (pt4.Live == 0 || PlayerMax < 4)
							{
								if (yy == 7 && xx == 12)
								{
									Typ = 0;
								}
								else if (yy == 8 && xx == 12)
								{
									Typ = 0;
								}
								else if (yy == 7 && xx == 13)
								{
									Typ = 0;
								}
								else if (yy == 8 && xx == 13)
								{
									Typ = 0;
								}
							}
						}
						else
						{
							if (yy == 7 && xx == 1)
							{
								Typ = 0;
							}
							else if (yy == 8 && xx == 1)
							{
								Typ = 0;
							}
							else if (yy == 7 && xx == 2)
							{
								Typ = 0;
							}
							else if (yy == 8 && xx == 2)
							{
								Typ = 0;
							}
							else if (yy == 7 && xx == 12)
							{
								Typ = 0;
							}
							else if (yy == 8 && xx == 12)
							{
								Typ = 0;
							}
							else if (yy == 7 && xx == 13)
							{
								Typ = 0;
							}
							else if (yy == 8 && xx == 13)
							{
								Typ = 0;
							}
						}
					}
					else if (Nr == 5 && !bDoubleSize && UpdateCtr % 50 == 0)
					{
						// Scene 5 swaps cells (3,2) and (4,2) to 267 and 268 only when bDoubleSize
						// is off, and then on just one call in 50, when the counter is a multiple
						// of 50.
						if (yy == 2 && xx == 3)
						{
							Typ = 267;
						}
						else if (yy == 2 && xx == 4)
						{
							Typ = 268;
						}
					}
					else if (Nr == 6)
					{                    
						// Cell (4,1) shows one tile for each joystick count from 1 to 4; with 0 or
						// more than 4 joysticks it keeps the scene tile.
						switch (JoyStickMax)
						{
							case 1:                                      
								if (yy == 1 && xx == 4)
								{
									Typ = 302;
								}
								break;
							case 2:
								if (yy == 1 && xx == 4)
								{
									Typ = 303;
								}
								break;
							case 3:
								if (yy == 1 && xx == 4)
								{
									Typ = 435;
								}
								break;
							case 4:
								if (yy == 1 && xx == 4)
								{
									Typ = 436;
								}
								break;
						}

						// UpdateCtr / 20 % 3 steps through 0, 1, 2, changing every 20 calls, so
						// cell (5,4) cycles 80, 84, 88 and cell (9,4) cycles 66, 70, 74.
						if (yy == 4 && xx == 5)
						{
							Typ = 79 + (UpdateCtr / 20 % 3) * 4 + 1;
						}
						else if (yy == 4 && xx == 9)
						{
							Typ = 65 + (UpdateCtr / 20 % 3) * 4 + 1;
						}
						// Quartett games animate cells (1,4) and (13,4) the same way, starting
						// from 379 and 351. Otherwise columns 0 to 2 and 12 upward of rows 2 to 6
						// get 0.
						if (bQuartett)
						{
							if (yy == 4 && xx == 1)
							{
								Typ = 378 + (UpdateCtr / 20 % 3) * 4 + 1;
							}
							else if (yy == 4 && xx == 13)
							{
								Typ = 350 + (UpdateCtr / 20 % 3) * 4 + 1;
							}
						}
						else if (yy >= 2 && yy <= 6)
						{
							if (xx <= 2 || xx >= 12)
							{
								Typ = 0;
							}
						}
						if (yy > 7)
						{
							// Below row 7, columns 1 to 7 get 0 unless the internet high score is
							// enabled and is neither loaded nor loading.
							if (!bInternetHiScore || bInternetHiScoreLoaded || bInternetHiScoreLoading)
							{
								if (xx >= 1 && xx <= 7)
								{
									Typ = 0;
								}
							}
						}
					}
					else if (Nr == 7)
					{
						if (yy == 0 && xx == 0)
						{
							// The four-step counter folds 3 back to 1, giving the sequence 0, 1,
							// 2, 1 over 80 calls. Corner (0,0) thus shows 256, 260, 264, 260, and
							// shows 0 while paused.
							int ani = (UpdateCtr / 20) % 4;
							if (ani == 3) ani = 1;
							Typ = 255 + ani * 4 + 1; 
							if (bPause) Typ = 0;
						}
						else if (yy == 0 && xx == 14)
						{
							// The right-hand corners use offset 3 instead of 1, so (14,0) and
							// (14,9) cycle 258, 262, 266, 262. The lower-left corner (0,9) uses
							// offset 1 but ignores bPause.
							int ani = (UpdateCtr / 20) % 4;
							if (ani == 3) ani = 1;
							Typ = 255 + ani * 4 + 3;
						}
						else if (yy == 9 && xx == 0)
						{
							int ani = (UpdateCtr / 20) % 4;
							if (ani == 3) ani = 1;
							Typ = 255 + ani * 4 + 1;
						}
						else if (yy == 9 && xx == 14)
						{
							int ani = (UpdateCtr / 20) % 4;
							if (ani == 3) ani = 1;
							Typ = 255 + ani * 4 + 3;
						}
					}

					// X and Y hold the truncated pixel values, and Z is always 0 for grid cells.
					visibleTiles[I].TileIndex = Typ;
					visibleTiles[I].X = X1;
					visibleTiles[I].Y = Y1;
					visibleTiles[I].Z = Z1;
					visibleTiles[I].Color = Color.White;
					I++;
				}
			}

            // Playerinfo ausgeben
            if (Nr == 1)
            {
                // Scene 1 draws the scores of players 0 and 1, right-aligned at x PX and extending
                // left in 11-pixel steps. Both entries are read whatever PlayerMax is.
                for (int PID = 0; PID < 2; PID++)
                {
                    PlayerTyp Play = (PlayerTyp)Player[PID];

                    // Digit tiles start at 43 for player 1 and at 53 for player 0, and digit d
                    // uses base plus d.
                    int PC = 43;
                    if (PID == 0)
                    {
                        PC += 10;
                    }
                    // With GridX and GridY of 32, player 1's score ends at x 103, y 269, and
                    // player 0's is shifted 307 pixels right to x 410.
                    int PX = (int)(3.0f * GridX) + 7;
                    int PY = (int)(8.0f * GridY) + 13;
                    if (PID == 0) // mirrored
                    {
                        PX += 307;
                    }
                    float PZ = 0f;

                    visibleTiles[I].TileIndex = PC;
                    visibleTiles[I].X = PX;
                    visibleTiles[I].Y = PY;
                    visibleTiles[I].Z = PZ;
                    visibleTiles[I].Color = Color.White;
                    I++;
                    // The two rightmost positions are always base tiles (digit 0), and a score of
                    // 0 draws a single base tile. Otherwise the hundreds, thousands, ten-thousands
                    // and hundred-thousands digits follow, each once the score passes 0, 999, 9999
                    // and 99999; a score of 4500 draws 0, 0, 5, 4 from right to left, and digits
                    // above the hundred-thousands are not drawn.
                    if (Play.Score > 0)
                    {
                        visibleTiles[I].TileIndex = PC;
                        visibleTiles[I].X = PX - 11;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                        visibleTiles[I].TileIndex = PC + (Play.Score / 100 % 10);
                        visibleTiles[I].X = PX - 11 - 11;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                        if (Play.Score > 999)
                        {
                            visibleTiles[I].TileIndex = PC + (Play.Score / 1000 % 10);
                            visibleTiles[I].X = PX - 11 - 11 - 11;
                            visibleTiles[I].Y = PY;
                            visibleTiles[I].Z = PZ;
                            visibleTiles[I].Color = Color.White;
                            I++;
                            if (Play.Score > 9999)
                            {
                                visibleTiles[I].TileIndex = PC + (Play.Score / 10000 % 10);
                                visibleTiles[I].X = PX - 11 - 11 - 11 - 11;
                                visibleTiles[I].Y = PY;
                                visibleTiles[I].Z = PZ;
                                visibleTiles[I].Color = Color.White;
                                I++;
                                if (Play.Score > 99999)
                                {
                                    visibleTiles[I].TileIndex = PC + (Play.Score / 100000 % 10);
                                    visibleTiles[I].X = PX - 11 - 11 - 11 - 11 - 11;
                                    visibleTiles[I].Y = PY;
                                    visibleTiles[I].Z = PZ;
                                    visibleTiles[I].Color = Color.White;
                                    I++;
                                }
                            }
                        }
                    }
                }
            }

            if (Nr == 1)
            {
                // Each of the first RowMax entries of HiScore fills one row, 22 pixels apart from
                // y 121. The row uses the same right-aligned digits ending at x 260, followed by
                // up to three letters at x 280, 291 and 302.
                for (int HA = 0; HA < RowMax; HA++)
                {
                    HiScoreTyp HiScr = (HiScoreTyp)HiScore[HA];

                    int CC = 53;  // Number-Base
                    int CP = 315;  // Char-Base
                    int PX = 260;
                    int PY = 121 + 22 * HA;
                    float PZ = 0f;

                    visibleTiles[I].TileIndex = CC;
                    visibleTiles[I].X = PX;
                    visibleTiles[I].Y = PY;
                    visibleTiles[I].Z = PZ;
                    visibleTiles[I].Color = Color.White;
                    I++;
                    if (HiScr.Score > 0)
                    {
                        visibleTiles[I].TileIndex = CC;
                        visibleTiles[I].X = PX - 11;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                        visibleTiles[I].TileIndex = CC + (HiScr.Score / 100 % 10);
                        visibleTiles[I].X = PX - 11 - 11;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                        if (HiScr.Score > 999)
                        {
                            visibleTiles[I].TileIndex = CC + (HiScr.Score / 1000 % 10);
                            visibleTiles[I].X = PX - 11 - 11 - 11;
                            visibleTiles[I].Y = PY;
                            visibleTiles[I].Z = PZ;
                            visibleTiles[I].Color = Color.White;
                            I++;
                            if (HiScr.Score > 9999)
                            {
                                visibleTiles[I].TileIndex = CC + (HiScr.Score / 10000 % 10);
                                visibleTiles[I].X = PX - 11 - 11 - 11 - 11;
                                visibleTiles[I].Y = PY;
                                visibleTiles[I].Z = PZ;
                                visibleTiles[I].Color = Color.White;
                                I++;
                                if (HiScr.Score > 99999)
                                {
                                    visibleTiles[I].TileIndex = CC + (HiScr.Score / 100000 % 10);
                                    visibleTiles[I].X = PX - 11 - 11 - 11 - 11 - 11;
                                    visibleTiles[I].Y = PY;
                                    visibleTiles[I].Z = PZ;
                                    visibleTiles[I].Color = Color.White;
                                    I++;
                                }
                            }
                        }
                    }

                    // A negative letter code leaves its slot empty, and a code c draws tile 315 +
                    // c.
                    if (HiScr.Char1 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char1;
                        visibleTiles[I].X = PX + 20;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }
                    if (HiScr.Char2 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char2;
                        visibleTiles[I].X = PX + 31;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }
                    if (HiScr.Char3 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char3;
                        visibleTiles[I].X = PX + 42;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }
                    // In phase 15, a player whose HiScoreRank equals this row and whose HiScorePos
                    // is below 3 gets marker tile 238 + PID at x 320. It also gets tile 315 +
                    // HiScoreValue placed at x 280 + 12 * HiScorePos, so position 2 lands at x
                    // 304.
                    if (Phase == 15)
                    {
                        for (int PID = 0; PID < PlayerMax; PID++)
                        {
                            PlayerTyp Play = (PlayerTyp)Player[PID];
                            if (Play.HiScoreRank == HA && Play.HiScorePos < 3)
                            {
                                visibleTiles[I].TileIndex = 238 + PID;
                                visibleTiles[I].X = PX + 60;
                                visibleTiles[I].Y = PY;
                                visibleTiles[I].Z = PZ;
                                visibleTiles[I].Color = Color.White;
                                I++;

                                visibleTiles[I].TileIndex = 315 + Play.HiScoreValue;
                                visibleTiles[I].X = PX + 20 + Play.HiScorePos * 12;
                                visibleTiles[I].Y = PY;
                                visibleTiles[I].Z = PZ;
                                visibleTiles[I].Color = Color.White;
                                I++;
                            }
                        }
                    }
                }
            }

            if (Nr == 7)
            {
                // Scene 7 lays WorldHiScore out in two columns of 12 rows, 22 pixels apart from y
                // 35: entries 0 to 11 at x 140 and entries 12 to 23 at x 377. The list must
                // therefore hold at least 24 entries, and digits and letters follow the same rules
                // as in the local table.
                for (int HA = 0; HA < 12; HA++)
                {
                    HiScoreTyp HiScr = (HiScoreTyp)WorldHiScore[HA];

                    int CC = 53;  // Number-Base
                    int CP = 315;  // Char-Base
                    int PX = 140;
                    int PY = 35 + 22 * HA;
                    float PZ = 0f;

                    visibleTiles[I].TileIndex = CC;
                    visibleTiles[I].X = PX;
                    visibleTiles[I].Y = PY;
                    visibleTiles[I].Z = PZ;
                    visibleTiles[I].Color = Color.White;
                    I++;
                    if (HiScr.Score > 0)
                    {
                        visibleTiles[I].TileIndex = CC;
                        visibleTiles[I].X = PX - 11;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                        visibleTiles[I].TileIndex = CC + (HiScr.Score / 100 % 10);
                        visibleTiles[I].X = PX - 11 - 11;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                        if (HiScr.Score > 999)
                        {
                            visibleTiles[I].TileIndex = CC + (HiScr.Score / 1000 % 10);
                            visibleTiles[I].X = PX - 11 - 11 - 11;
                            visibleTiles[I].Y = PY;
                            visibleTiles[I].Z = PZ;
                            visibleTiles[I].Color = Color.White;
                            I++;
                            if (HiScr.Score > 9999)
                            {
                                visibleTiles[I].TileIndex = CC + (HiScr.Score / 10000 % 10);
                                visibleTiles[I].X = PX - 11 - 11 - 11 - 11;
                                visibleTiles[I].Y = PY;
                                visibleTiles[I].Z = PZ;
                                visibleTiles[I].Color = Color.White;
                                I++;
                                if (HiScr.Score > 99999)
                                {
                                    visibleTiles[I].TileIndex = CC + (HiScr.Score / 100000 % 10);
                                    visibleTiles[I].X = PX - 11 - 11 - 11 - 11 - 11;
                                    visibleTiles[I].Y = PY;
                                    visibleTiles[I].Z = PZ;
                                    visibleTiles[I].Color = Color.White;
                                    I++;
                                }
                            }
                        }
                    }
                    if (HiScr.Char1 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char1;
                        visibleTiles[I].X = PX + 20;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }
                    if (HiScr.Char2 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char2;
                        visibleTiles[I].X = PX + 31;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }
                    if (HiScr.Char3 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char3;
                        visibleTiles[I].X = PX + 42;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }

                    // The same row index plus 12 fetches the right-hand entry, which is drawn at x
                    // 377 on the same row.
                    HiScr = (HiScoreTyp)WorldHiScore[HA + 12];

                    PX = 377;
                    PY = 35 + 22 * HA;

                    visibleTiles[I].TileIndex = CC;
                    visibleTiles[I].X = PX;
                    visibleTiles[I].Y = PY;
                    visibleTiles[I].Z = PZ;
                    visibleTiles[I].Color = Color.White;
                    I++;
                    if (HiScr.Score > 0)
                    {
                        visibleTiles[I].TileIndex = CC;
                        visibleTiles[I].X = PX - 11;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                        visibleTiles[I].TileIndex = CC + (HiScr.Score / 100 % 10);
                        visibleTiles[I].X = PX - 11 - 11;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                        if (HiScr.Score > 999)
                        {
                            visibleTiles[I].TileIndex = CC + (HiScr.Score / 1000 % 10);
                            visibleTiles[I].X = PX - 11 - 11 - 11;
                            visibleTiles[I].Y = PY;
                            visibleTiles[I].Z = PZ;
                            visibleTiles[I].Color = Color.White;
                            I++;
                            if (HiScr.Score > 9999)
                            {
                                visibleTiles[I].TileIndex = CC + (HiScr.Score / 10000 % 10);
                                visibleTiles[I].X = PX - 11 - 11 - 11 - 11;
                                visibleTiles[I].Y = PY;
                                visibleTiles[I].Z = PZ;
                                visibleTiles[I].Color = Color.White;
                                I++;
                                if (HiScr.Score > 99999)
                                {
                                    visibleTiles[I].TileIndex = CC + (HiScr.Score / 100000 % 10);
                                    visibleTiles[I].X = PX - 11 - 11 - 11 - 11 - 11;
                                    visibleTiles[I].Y = PY;
                                    visibleTiles[I].Z = PZ;
                                    visibleTiles[I].Color = Color.White;
                                    I++;
                                }
                            }
                        }
                    }
                    if (HiScr.Char1 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char1;
                        visibleTiles[I].X = PX + 20;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }
                    if (HiScr.Char2 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char2;
                        visibleTiles[I].X = PX + 31;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }
                    if (HiScr.Char3 >= 0)
                    {
                        visibleTiles[I].TileIndex = CP + HiScr.Char3;
                        visibleTiles[I].X = PX + 42;
                        visibleTiles[I].Y = PY;
                        visibleTiles[I].Z = PZ;
                        visibleTiles[I].Color = Color.White;
                        I++;
                    }
                }
            }

            // Pause
            if (bPause)
            {
                // Pause adds tiles 300 and 301 at the top left, a fixed 32 pixels apart, not
                // scaled by zoomFactor.
                visibleTiles[I].TileIndex = 300;
                visibleTiles[I].X = 0f;
                visibleTiles[I].Y = 0f;
                visibleTiles[I].Z = 0;
                visibleTiles[I].Color = Color.White;
                I++;
                visibleTiles[I].TileIndex = 301;
                visibleTiles[I].X = 32f;
                visibleTiles[I].Y = 0f;
                visibleTiles[I].Z = 0;
                visibleTiles[I].Color = Color.White;
                I++;
            }
			
			// Internet HiScore Lademeldung ausgeben
			if( bInternetHiScoreLoading )
			{
                // While the internet high score is loading, tiles 304 to 307 run right from x 367,
                // spaced by tileWidth and not scaled by zoomFactor.
                for (int ba = 0; ba < 4; ba++)
                {
                    visibleTiles[I].TileIndex = 304 + ba;
                    visibleTiles[I].X = 367 +ba*tileWidth;
                    visibleTiles[I].Y = 0;
                    visibleTiles[I].Z = 0;
                    visibleTiles[I].Color = Color.White;
                    I++;
                }
			}

            // DeathMatch
            if (bDeathMatch)
            {
                // Death match adds tiles 437 to 440 from x 172, with the same unscaled tileWidth
                // spacing.
                int START = 172;
                for (int ba = 0; ba < 4; ba++)
                {
                    visibleTiles[I].TileIndex = 437 + ba;
                    visibleTiles[I].X = START + ba*tileWidth;
                    visibleTiles[I].Y = 0;
                    visibleTiles[I].Z = 0;
                    visibleTiles[I].Color = Color.White;
                    I++;
                }
            }

			// The renderer's list is cleared only after the buffer is fully built, so an exception
			// while building skips ClearTiles and the flush for that call.
			ClearTiles();


            // Quartett games shift every tile, grid and overlays alike, 32 pixels down as it is
            // handed on; the Y values stored in the buffer stay unshifted.
            int tilesOffsetY = 0;
            if (bQuartett)
                tilesOffsetY = 32;

			// 2D-Bilder ausgeben
			for(int LL=0;LL<I;LL++)
			{
                // X, Y and Z are truncated to int here; grid and score positions are already whole
                // numbers.
                AddTile((int)visibleTiles[LL].X, (int)visibleTiles[LL].Y + tilesOffsetY, (int)visibleTiles[LL].Z, visibleTiles[LL].TileIndex);
			}
			// The count returned by FlushTiles is only logged, and only when DETAIL is above 2.
			int Flushed = FlushTiles();

			if( DETAIL > 2) 
				Report("Flush:" + Flushed);
		}
		catch(Exception e)
		{
			// The exception is reported, with DebugPhase, only when DETAIL is above 2 and TEST is
			// set; otherwise it is dropped.
			if( DETAIL > 2 && TEST > 0)
				Report("Ex  UpdVisTil:"+DebugPhase+":"+e.Message);
		}
	}


	// random-Funktion
	public int RandNext(int max)
	{
		// Draws from the shared rand, counting calls in randctr and keeping the result in randakt.
		// A max of 0 or below returns 0 without touching rand and reports only when TEST is set;
		// otherwise the result lies in 0 to max minus 1, so RandNext(7) gives 0 to 6.
		randctr++;
		if(max>0)
			randakt = rand.Next( max );
		else
		{
			randakt = 0;
			if(TEST>0)
				Report("Max Random<0!");
		}
		return randakt;
	}
	// random-Funktion min-Werte inklusive
	public int RandNext(int min,int max) 
	{
		// Returns min to max minus 1, as Random.Next does, so RandNext(2, 13) gives 2 to 12. Only
		// max is checked: a max of 0 or below returns 0, while a min above a positive max reaches
		// Random.Next, which throws ArgumentOutOfRangeException.
		randctr++;
		if(max>0)
			randakt = rand.Next(min,max);
		else
		{
			randakt = 0;
			if(TEST>0)
				Report("Max Random<0!");
		}
		return randakt;
	}



		// Spielaufbau
		public void InitGameData()
		{
			// Creates a new rand and new Player and Monster lists, replacing any earlier ones. Two
			// players are always created, player 0 at (12,7) and player 1 at (2,7), each with 3
			// lives; quartett games add player 2 at (2,0) and player 3 at (12,0).
			if(TEST>0)
				Report("InitGameData");

			rand = new Random();

			// Grundlegende Spielereigenschaften
			Player = new ArrayList();
			PlayerTyp PlayerData = new PlayerTyp();
			PlayerData.Live = 3;
            PlayerData.x = 12;
			PlayerData.y = 7;
			PlayerData.dir = 4;
			PlayerData.Modus = 0;
			PlayerData.dir2 = -1;
			PlayerData.ShotSound = -1;
			Player.Add( PlayerData );

			PlayerData = new PlayerTyp();
            PlayerData.Live = 3;
            PlayerData.x = 2;
			PlayerData.y = 7;
			PlayerData.dir = 4;
			PlayerData.Modus = 0;
			PlayerData.dir2 = -1;
			PlayerData.ShotSound = -1;
			Player.Add( PlayerData );

			if (bQuartett)
			{
				PlayerData = new PlayerTyp();
				PlayerData.Live = 3;
				PlayerData.x = 2;
				PlayerData.y = 0;
				PlayerData.dir = 4;
				PlayerData.Modus = 0;
				PlayerData.dir2 = -1;
				PlayerData.ShotSound = -1;
				Player.Add( PlayerData );

				PlayerData = new PlayerTyp();
				PlayerData.Live = 3;
				PlayerData.x = 12;
				PlayerData.y = 0;
				PlayerData.dir = 4;
				PlayerData.Modus = 0;
				PlayerData.dir2 = -1;
				PlayerData.ShotSound = -1;
				Player.Add( PlayerData );
			}

			// Monsters
			Monster = new ArrayList();
			// Each monster gets a random x from 2 to 12 and y from 1 to 4, redrawn until no
			// earlier monster shares its 2 by 2 block, compared by x / 2 and y / 2. Those ranges
			// give 6 times 3 = 18 blocks, so the loop can only finish while MonsterTotal is at
			// most 18.
			for(int i=0;i<MonsterTotal;i++)
			{
				MonsterTyp MonsterData = new MonsterTyp();
				bool Gen = false;
				while(!Gen)
				{
                    MonsterData.x = RandNext(2, 13);
					MonsterData.y = RandNext(1,5);
					Gen=true;
					for(int k=0;k<i;k++)
					{
						MonsterTyp MonsterData2 = (MonsterTyp)Monster[k];
						// For example, x 5, y 3 falls in block (2,1), the same block as x 4, y 2,
						// so that draw is rejected and repeated.
						if(MonsterData.x/2==MonsterData2.x/2 &&
							MonsterData.y/2==MonsterData2.y/2)
							Gen = false;
					}
				}
                    
				MonsterData.Typ = 0;
				MonsterData.dir = 3;
				Monster.Add(MonsterData);
			}

			MonsterStep = 1;
			MonsterRound = 8;
		}

		// Zufälliges Dungeonfeld einladen
		public void RandomDungeon()
		{
			// Dungeons 3, 12 and any above 14 always use their own layout. Dungeons 0 to 6
			// otherwise draw an unused layout from 0 to 6, and the rest draw from 7 to 14; each
			// pick is marked in DungeonsDone so it is not drawn again until NewGame clears the
			// marks.
			int layout = Dungeon;
			bool found;
			int idx;

			Report("RandomDungeon Init");

			if (Dungeon == 3 || Dungeon == 12 || Dungeon > 14)
			{
				layout = Dungeon;
			}
			else if (Dungeon < 7)
			{
				// The draw repeats until it hits an unmarked entry, so it only ends while one is
				// left in its range. NewGame marks 3 and 12, leaving six free layouts in 0 to 6
				// and seven in 7 to 14.
				found = false;
				while (!found)
				{
					idx = RandNext(7);
					if (!DungeonsDone[idx])
					{
						DungeonsDone[idx] = true;
						layout = idx;
						found = true;
					}
				}
			}
			else
			{
				found = false;
				while (!found)
				{
					idx = 7 + RandNext(8);
					if (!DungeonsDone[idx])
					{
						DungeonsDone[idx] = true;
						layout = idx;
						found = true;
					}
				}
			}
			int X1, Y1;
			// Dungeons is indexed by layout, row, column, while gameBoard is indexed by column,
			// row. A stored value v above 0 becomes ground tile v + 1 and anything else becomes
			// Stern1; Middle and Foreground are reset to Stern1 on every cell.
			for (X1 = 0; X1 < MAXX; X1++)
			{
				for (Y1 = 0; Y1 < MAXY; Y1++)
				{
					if (Dungeons[layout, Y1, X1] > 0)
					{
						// Row 7, columns 5 to 9 keep the tiles of the current Dungeon rather than
						// of the picked layout, so that strip of the board stays the same
						// whatever layout is chosen.
						if(Y1==7 && X1>=5 && X1<=9)
							gameBoard[X1, Y1].Ground = (TileIndex)(Dungeons[Dungeon, Y1, X1] + 1);
						else
							gameBoard[X1, Y1].Ground = (TileIndex)(Dungeons[layout, Y1, X1] + 1);
					}
					else
					{
						gameBoard[X1, Y1].Ground = TileIndex.Stern1;
					}
					gameBoard[X1, Y1].Middle = TileIndex.Stern1;
					gameBoard[X1, Y1].Foreground = TileIndex.Stern1;
				}
			}
			Report("RandomDungeon" + Dungeon + "<-" + layout);
		}

		// Neuen Spieler beginnen
		public void NewGame()
		{
			if(TEST>0)
				Report("NewGame");

			// Only the first PlayerMax entries are reset, so PlayerMax must not exceed the size of
			// the list InitGameData built. A HiScoreRank of -1 matches no high-score row, so no
			// entry marker appears in scene 1.
			for(int i=0;i<PlayerMax;i++)
			{
				PlayerTyp Play=(PlayerTyp)Player[i];
				Play.Live = 3;
				Play.Score = 0;
				Play.HiScoreRank = -1;
				Play.Modus = 0;
				// The changed value is stored back into the list.
				Player[i]=Play;
			}

			// Game-wide state returns to dungeon 0 with five high-score rows shown.
			SuperAggro = 0;
            Dungeon = 0;
            bDSD = false;
			bHighScoreReached = false;
            bHighScoreCheated = false;
            RowMax = 5;

            // DungeonsDone is reset before NewLevel runs, so that its RandomDungeon call does not
            // see the previous game's marks.
            for (int i = 0; i < 15; i++)
                DungeonsDone[i] = false;

            // Layouts 3 and 12 are marked as used so the random picks in RandomDungeon never land
            // on them; dungeons 3 and 12 take those layouts directly.
            DungeonsDone[3] = true;
            DungeonsDone[12] = true;

			NewLevel();
		}
	}

}
