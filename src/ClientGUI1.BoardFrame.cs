/*
 * Builds the whole screen as a flat list of sprite tiles on every call and passes it on through
 * ClearTiles, AddTile and FlushTiles. UpdateVisibleTiles writes entries into the reused
 * visibleTiles buffer in a fixed order: optional header rows, backdrop tiles, the three board
 * layers, player countdowns and scores, players and their shots, monsters with their radar marks,
 * phase pictures, then status markers and the world high-score line, and that order is the order
 * handed to AddTile. Along the way it reads game state such as Phase, Round, iDoubleScore, the
 * mode flags, gameBoard, Player, Monster and WorldHiScore, and it sets the form and video
 * background colours, MaxTilesOld and bHighScoreReached. Board items are placed at cell number
 * times the zoomed tile size plus pixel offsets, while the pause, loading, high-score and
 * death-match items use fixed pixels. An exception anywhere ends the call and is reported only
 * when DETAIL and TEST allow it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Draw;


namespace Tribes
{
    public partial class ClientGUI1 : System.Windows.Forms.Form
    {
        #region Methods
        /// <summary>
        /// Rebuilds the whole tile list from scratch on each call. Index counts the entries written
        /// so far, and every section appends at Index and then advances it. The total must stay
        /// within the 500-entry buffer: the writes are unchecked, so a 501st entry throws, and the
        /// catch then skips every renderer call for that frame.
        /// </summary>
        private void UpdateVisibleTiles()
        {
            // DebugPhase is set to 0 here and is the value printed in the exception report at the
            // end; no step in this method changes it.
            DebugPhase = 0;
            try
            {
                // Cell size in pixels: one tile scaled by zoomFactor. With zoomFactor 1.0 a
                // cell at column 3 starts at x = 96.
                float zx = tileWidth * zoomFactor;
                float zy = tileHeight * zoomFactor;
                int MAXTILES = 500;
                // The buffer is allocated on the first call and then reused, and it is only
                // replaced when it is null or its length differs from MAXTILES. Old entries past
                // Index stay in it but are never read, because the final loop stops at Index.
                if (visibleTiles == null || MAXTILES != visibleTiles.Length)
                {
                    visibleTiles = new TileInstance[MAXTILES];
                }
                int Index = 0;
                // max is the buffer length, used at the end to cap how many entries are handed to
                // AddTile.
                int max = visibleTiles.GetLength(0);

                // Row offset added to every board-relative y coordinate below: 0 normally, and 2
                // when bQuartett draws header rows above the board.
                int iGlobalHeight = 0;

                // Wände
                if (bQuartett)
                {
                    int ix;
                    int iY;
                    int iTileNr;

                    // Board content is pushed down two rows, while the header loop covers rows 0
                    // to 2, so header row 2 and board row 0 get the same pixel y.
                    iGlobalHeight = 2;

                    for (ix = 0; ix < MAXX; ++ix)
                    {
                        for (iY = 0; iY < 3; ++iY)
                        {
                            int tmpX = (int)(ix * zx);
                            int tmpY2 = (int)(iY * zy);
                            float tmpZ = 0.0f;

                            // Backdrop tile under each header cell. (Round / 10) % 3 gives a
                            // three-state cycle of ten rounds each: Round 0 to 9 gives state 0 and
                            // tile 178, 10 to 19 gives state 1 and no backdrop, 20 to 29 gives
                            // state 2 and tile 179, and Round 30 starts again at state 0.
                            if (iDoubleScore > 10
                                 && Phase == 10 && !bWizard && !bWorlord)
                            {
                                int ii = (Round / 10) % 3;
                                switch (ii)
                                {
                                    case 0:
                                        visibleTiles[Index].TileIndex = 178;
                                        visibleTiles[Index].X = tmpX;
                                        visibleTiles[Index].Y = tmpY2;
                                        visibleTiles[Index].Z = tmpZ;
                                        visibleTiles[Index].Color = Color.White;
                                        ++Index;
                                        break;
                                    case 2:
                                        visibleTiles[Index].TileIndex = 179;
                                        visibleTiles[Index].X = tmpX;
                                        visibleTiles[Index].Y = tmpY2;
                                        visibleTiles[Index].Z = tmpZ;
                                        visibleTiles[Index].Color = Color.White;
                                        ++Index;
                                        break;
                                }


                            }

                            // DungeonHeader stores zero-based tile numbers. Adding 1 turns the
                            // empty values -1 and 0 into 0 and 1, so that the check below can skip
                            // them.
                            iTileNr = DungeonHeader[iY, ix] + 1;
                            if (iTileNr > 1)
                            {
                                // Under bWorluk, low header values are moved 195 tiles along: a
                                // stored 5 gives iTileNr 6, then 201, and finally TileIndex 200.
                                if (bWorluk && iTileNr < 20) iTileNr += 195;
                                visibleTiles[Index].TileIndex = iTileNr - 1;
                                visibleTiles[Index].X = tmpX;
                                visibleTiles[Index].Y = tmpY2;
                                visibleTiles[Index].Z = tmpZ;
                                visibleTiles[Index].Color = Color.White;
                                ++Index;

                                // Extra animated overlay on the same cell. The test uses the
                                // stored DungeonHeader value rather than iTileNr, which may
                                // already have been shifted by 195. (Round / 8) % 4 steps through
                                // 240 to 243, one step every 8 rounds, and unlike the base tile no
                                // 1 is subtracted.
                                if (iDoubleScore == 0
                                     && Phase == 10
                                     && bWorluk && DungeonHeader[iY, ix] + 1 <= 20)
                                {
                                    iTileNr = 240 + (Round / 8) % 4;
                                    visibleTiles[Index].TileIndex = iTileNr;
                                    visibleTiles[Index].X = tmpX;
                                    visibleTiles[Index].Y = tmpY2;
                                    visibleTiles[Index].Z = tmpZ;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                }
                            }
                        }
                    }
                }



                // The background colour follows the same 10-round cycle as the backdrop tiles:
                // blue for state 0, black for 1, red for 2.
                if (iDoubleScore > 10
                     && Phase == 10 && !bWizard && !bWorlord)
                {
                    switch ((Round / 10) % 3)
                    {
                        case 0:
                            SetVideoBackColor(0, 0, 255);
                            break;
                        case 1:
                            SetVideoBackColor(0, 0, 0);
                            break;
                        case 2:
                            SetVideoBackColor(255, 0, 0);
                            break;
                    }

                    // In windowed mode the form BackColor shows the cycle colour. In full screen
                    // the form colour is left alone, and the margin around the board is filled
                    // with backdrop tiles instead.
                    if (!bFull)
                    {
                        switch ((Round / 10) % 3)
                        {
                            case 0:
                                this.BackColor = Color.Blue;
                                break;
                            case 1:
                                this.BackColor = Color.Black;
                                break;
                            case 2:
                                this.BackColor = Color.Red;
                                break;
                        }
                    }
                    else
                    {
                        int iXX = 4;
                        int iYY = 3;
                        // Walks a frame four columns and three rows wider than the board on every
                        // side, and the test below keeps only the cells outside the board, so only
                        // the margin is filled. These positions ignore iGlobalHeight. State 1 adds
                        // nothing. The continue inside the switch just moves on to the next iY,
                        // since nothing follows the switch in the loop body.
                        for (int iX = -iXX; iX < MAXX + iXX; ++iX)
                        {
                            for (int iY = -iYY; iY < MAXY + iYY; ++iY)
                            {
                                if (iX < 0 || iX >= MAXX || iY < 0 || iY >= MAXY)
                                {
                                    int tmpX = (int)(iX * zx);
                                    int tmpY2 = (int)(iY * zy);
                                    float tmpZ = 0.0f;

                                    {
                                        int ii = (Round / 10) % 3;
                                        switch (ii)
                                        {
                                            case 0:
                                                visibleTiles[Index].TileIndex = 178;
                                                visibleTiles[Index].X = tmpX;
                                                visibleTiles[Index].Y = tmpY2;
                                                visibleTiles[Index].Z = tmpZ;
                                                visibleTiles[Index].Color = Color.White;
                                                ++Index;
                                                continue;
                                            case 2:
                                                visibleTiles[Index].TileIndex = 179;
                                                visibleTiles[Index].X = tmpX;
                                                visibleTiles[Index].Y = tmpY2;
                                                visibleTiles[Index].Z = tmpZ;
                                                visibleTiles[Index].Color = Color.White;
                                                ++Index;
                                                continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Outside the flashing condition the video back colour is black, and in
                    // windowed mode BackColor is only assigned when it is not black already.
                    SetVideoBackColor(0, 0, 0);
                    if (!bFull)
                    {
                        if (this.BackColor != Color.Black)
                        {
                            this.BackColor = Color.Black;
                        }
                    }
                }

                // Main board: every cell of the MAXX by MAXY grid, placed at pixel x = column
                // times zx and pixel y = (row plus iGlobalHeight) times zy. For example, with
                // bQuartett set, cell (0,0) lands at y = 2 * zy.
                for (int ii = 0; ii < MAXX; ++ii)
                {
                    for (int jj = 0; jj < MAXY; ++jj)
                    {
                        int x = (int)(ii * zx);
                        int y = jj;
                        if (bQuartett)
                        {
                            y += iGlobalHeight;
                        }

                        int py = (int)(y * zy);

                        float z = 0.0f;


                        // Same three-state backdrop as the header. It is added for each cell
                        // before that cell's layers, so it comes earlier in the tile list.
                        if (iDoubleScore > 10
                             && Phase == 10 && !bWizard && !bWorlord)
                        {
                            int i = (Round / 10) % 3;
                            switch (i)
                            {
                                case 0:
                                    visibleTiles[Index].TileIndex = 178;
                                    visibleTiles[Index].X = x;
                                    visibleTiles[Index].Y = py;
                                    visibleTiles[Index].Z = z;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                    break;
                                case 2:
                                    visibleTiles[Index].TileIndex = 179;
                                    visibleTiles[Index].X = x;
                                    visibleTiles[Index].Y = py;
                                    visibleTiles[Index].Z = z;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                    break;
                            }
                        }


                        // Three layers per cell, in the order Ground, Middle, Foreground. A layer
                        // value of 0 or less adds nothing. The drawn TileIndex is the stored value
                        // minus 1.
                        for (int k = 0; k < 3; ++k)
                        {
                            int TileNr = -1;
                            switch (k)
                            {
                                case 0: TileNr = (int)gameBoard[ii, jj].Ground; break;
                                case 1: TileNr = (int)gameBoard[ii, jj].Middle; break;
                                case 2: TileNr = (int)gameBoard[ii, jj].Foreground; break;
                            }

                            if (TileNr > 0)
                            {
                                // Under bWorluk only the ground layer is moved 195 tiles along.
                                // Results from 316 to 329, which come from ground values 121 to
                                // 134, are replaced by 135 and drawn as tile 134. For example,
                                // ground 125 gives 320, then 135, then TileIndex 134, while ground
                                // 5 gives 200 and TileIndex 199.
                                if (bWorluk && k == 0)
                                {
                                    TileNr += 195;
                                    if (TileNr > 315 && TileNr < 330)
                                    {
                                        TileNr = 135;
                                    }
                                }

                                visibleTiles[Index].TileIndex = TileNr - 1;
                                visibleTiles[Index].X = x;
                                visibleTiles[Index].Y = py;
                                visibleTiles[Index].Z = z;
                                visibleTiles[Index].Color = Color.White;
                                ++Index;

                                // Animated overlay for ground values 2 to 20, 39 to 43,
                                // Questionmark or Sphinx, shown only while iDoubleScore is 0 in
                                // phase 10 under bWorluk. The test reads the stored Ground, not
                                // the shifted TileNr. Because && binds tighter than ||, each range
                                // is its own alternative. The tile cycles from 240 to 243 every 8
                                // rounds.
                                if (iDoubleScore == 0
                                     && Phase == 10
                                     && k == 0 && bWorluk)
                                {
                                    if ((int)gameBoard[ii, jj].Ground > 1 && (int)gameBoard[ii, jj].Ground <= 20
                                         || ((int)gameBoard[ii, jj].Ground >= 39 && (int)gameBoard[ii, jj].Ground <= 43
                                             || gameBoard[ii, jj].Ground == TileIndex.Questionmark
                                             || gameBoard[ii, jj].Ground == TileIndex.Sphinx
                                            )
                                       )
                                    {
                                        TileNr = 240 + (Round / 8) % 4;
                                        visibleTiles[Index].TileIndex = TileNr;
                                        visibleTiles[Index].X = x;
                                        visibleTiles[Index].Y = py;
                                        visibleTiles[Index].Z = z;
                                        visibleTiles[Index].Color = Color.White;
                                        ++Index;
                                    }
                                }
                            }
                        }

                    }
                }


                // Player Delays
                for (int idx = 0; idx < PlayerMax; ++idx)
                {
                    PlayerTyp Spieler = (PlayerTyp)Player[idx];

                    // Per-player base for the digit tiles, the same one the score section uses:
                    // player 0 uses 53, player 1 the default 43, player 2 uses 394 and player 3
                    // uses 364.
                    int iTileNr = 43;
                    switch (idx)
                    {
                        case 0: iTileNr = 53; break;
                        case 2: iTileNr = 394; break;
                        case 3: iTileNr = 364; break;
                    }

                    // Only players in Modus 0 or 1 show a countdown; any other mode skips straight
                    // to the next player.
                    switch (Spieler.Modus)
                    {
                        case 0:
                        case 1: break;
                        default: continue;
                    }

                    // The digit is 10 - CountDown / 20 and is shown only while it is under 10,
                    // that is, while CountDown is at least 20. For example, CountDown 150 gives
                    // 150 / 20 = 7, so digit 3 and tile base + 3. CountDown 19 gives 10, so
                    // nothing is drawn.
                    if ((10 - Spieler.CountDown / 20) < 10)
                    {
                        // Pixel position: x = 3 * zx + 19, plus 232 for players 0 and 3. For y,
                        // players 0 and 1 use row 7 and players 2 and 3 use row 0, shifted by
                        // iGlobalHeight, plus 11 px.
                        int px = (int)(3.0f * zx) + 19;
                        int ix = 7;
                        if (idx > 1) ix = 0;
                        int py = (int)((ix + iGlobalHeight) * zy) + 11;
                        if (idx == 0 || idx == 3)
                        {
                            px += 232;
                        }

                        float z = 0.0f;
                        visibleTiles[Index].TileIndex = iTileNr + (10 - Spieler.CountDown / 20);
                        visibleTiles[Index].X = px;
                        visibleTiles[Index].Y = py;
                        visibleTiles[Index].Z = z;
                        visibleTiles[Index].Color = Color.White;
                        ++Index;
                    }
                }



                // Player Score
                for (int idx = 0; idx < PlayerMax; ++idx)
                {
                    PlayerTyp Spieler = (PlayerTyp)Player[idx];

                    int iTileNr = 43;
                    switch (idx)
                    {
                        case 0: iTileNr = 53; break;
                        case 2: iTileNr = 394; break;
                        case 3: iTileNr = 364; break;
                    }

                    // Score anchor: x = 3 * zx + 7, plus 307 for players 0 and 3. Players 0 and 1
                    // sit at row 8 plus 13 px. Players 2 and 3 sit at row -2 plus 31 px (13 + 18),
                    // both shifted by iGlobalHeight.
                    int px = (int)(3.0f * zx) + 7;
                    int ix = 8;
                    if (idx > 1) ix = -2;
                    int py = (int)((ix + iGlobalHeight) * zy) + 13;
                    if (idx > 1) py += 18;
                    if (idx == 0 || idx == 3)
                    {
                        px += 307;
                    }

                    float z = 0.0f;
                    // Digits are laid out right to left, 11 px apart, each tile being the base
                    // plus one digit. The rightmost two are always base + 0, so only the hundreds
                    // and higher digits come from Score. For example, Score 1234 gives, left to
                    // right, base+1, base+2, base+0, base+0. Score 0 shows a single base tile, and
                    // digits beyond the hundred thousands are not drawn.
                    visibleTiles[Index].TileIndex = iTileNr;
                    visibleTiles[Index].X = px;
                    visibleTiles[Index].Y = py;
                    visibleTiles[Index].Z = z;
                    visibleTiles[Index].Color = Color.White;
                    ++Index;

                    if (Spieler.Score > 0)
                    {
                        visibleTiles[Index].TileIndex = iTileNr;
                        visibleTiles[Index].X = px - 11;
                        visibleTiles[Index].Y = py;
                        visibleTiles[Index].Z = z;
                        visibleTiles[Index].Color = Color.White;
                        ++Index;

                        visibleTiles[Index].TileIndex = iTileNr + (Spieler.Score / 100) % 10;
                        visibleTiles[Index].X = px - 22;
                        visibleTiles[Index].Y = py;
                        visibleTiles[Index].Z = z;
                        visibleTiles[Index].Color = Color.White;
                        ++Index;

                        // Each higher digit is added only once the score reaches that size, so no
                        // leading zeros appear above the hundreds digit.
                        if (Spieler.Score > 999)
                        {
                            visibleTiles[Index].TileIndex = iTileNr + (Spieler.Score / 1000) % 10;
                            visibleTiles[Index].X = px - 33;
                            visibleTiles[Index].Y = py;
                            visibleTiles[Index].Z = z;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;

                            if (Spieler.Score > 9999)
                            {
                                visibleTiles[Index].TileIndex = iTileNr + (Spieler.Score / 10000) % 10;
                                visibleTiles[Index].X = px - 44;
                                visibleTiles[Index].Y = py;
                                visibleTiles[Index].Z = z;
                                visibleTiles[Index].Color = Color.White;
                                ++Index;

                                if (Spieler.Score > 99999)
                                {
                                    visibleTiles[Index].TileIndex = iTileNr + (Spieler.Score / 100000) % 10;
                                    visibleTiles[Index].X = px - 55;
                                    visibleTiles[Index].Y = py;
                                    visibleTiles[Index].Z = z;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                }
                            }
                        }
                    }
                }

                // Player sprites. Modus 2 and 3 draw the moving figure, Modus 4 draws a
                // CountDown-driven sequence, and any other mode draws nothing.
                for (int idx = 0; idx < PlayerMax; ++idx)
                {
                    PlayerTyp Spieler = (PlayerTyp)Player[idx];
                    switch (Spieler.Modus)
                    {
                        case 2:
                        case 3:
                            {
                                int px = (int)(Spieler.x * zx) + Spieler.dx;
                                int py = (int)((Spieler.y + iGlobalHeight) * zy) + Spieler.dy;
                                float pz = 0.0f;

                                // Figure tile = dir + Animat * 4 + a per-player base: 63, 79, 378
                                // or 348 for players 0 to 3. For example, player 1 with dir 2 and
                                // Animat 1 gives 2 + 4 + 79 = 85. The position is the cell times
                                // the zoomed tile size plus the pixel offsets dx and dy.
                                int iTileNr2 = Spieler.dir + Spieler.Animat * 4;
                                switch (idx)
                                {
                                    case 0:
                                        iTileNr2 += 63;
                                        break;
                                    case 1:
                                        iTileNr2 += 79;
                                        break;
                                    case 2:
                                        iTileNr2 += 378; break;
                                    case 3:
                                        iTileNr2 += 348; break;

                                }

                                visibleTiles[Index].TileIndex = iTileNr2;
                                visibleTiles[Index].X = (int)px;
                                visibleTiles[Index].Y = (int)py;
                                visibleTiles[Index].Z = pz;
                                visibleTiles[Index].Color = Color.White;
                                ++Index;

                                // While fmode is above 0, the player's shot is drawn from its own
                                // cell and offsets. Its tile, 95 + fdir, is the same for every
                                // player.
                                if (Spieler.fmode > 0)
                                {
                                    px = (int)(Spieler.fx * zx) + Spieler.fdx;
                                    py = (int)((Spieler.fy + iGlobalHeight) * zy) + Spieler.fdy;

                                    iTileNr2 = 95 + Spieler.fdir;
                                    visibleTiles[Index].TileIndex = iTileNr2;
                                    visibleTiles[Index].X = (int)px;
                                    visibleTiles[Index].Y = (int)py;
                                    visibleTiles[Index].Z = pz;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                }
                                break;
                            }
                        case 4:
                            {
                                // Below 30, every player's figure alternates between the block at
                                // 63 and the block 16 higher, by the parity of idx + CountDown /
                                // n. n grows from 2 to 3 to 4 as CountDown drops below 20 and then
                                // 10, so each tile holds for more counts. For player 0, CountDown
                                // 25 gives 12, even, block 63, and CountDown 23 gives 11, odd,
                                // block 79.
                                if (Spieler.CountDown < 30)
                                {
                                    int px = (int)(Spieler.x * zx) + Spieler.dx;
                                    int py = (int)((Spieler.y + iGlobalHeight) * zy) + Spieler.dy;
                                    float pz = 0.0f;

                                    int iTileNr2 = 63 + Spieler.dir + Spieler.Animat * 4
                                                  + ((idx + Spieler.CountDown / 2) % 2) * 16;
                                    if (Spieler.CountDown < 20)
                                    {
                                        iTileNr2 = 63 + Spieler.dir + Spieler.Animat * 4
                                                      + ((idx + Spieler.CountDown / 3) % 2) * 16;
                                    }
                                    if (Spieler.CountDown < 10)
                                    {
                                        iTileNr2 = 63 + Spieler.dir + Spieler.Animat * 4
                                                      + ((idx + Spieler.CountDown / 4) % 2) * 16;
                                    }
                                    
                                    visibleTiles[Index].TileIndex = iTileNr2;
                                    visibleTiles[Index].X = (int)px;
                                    visibleTiles[Index].Y = (int)py;
                                    visibleTiles[Index].Z = pz;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;


                                }
                                else
                                {
                                    // From 30 to 58 the tile is 69 + CountDown, one tile per count
                                    // from 99 to 127. At 59 and above nothing is drawn.
                                    if (Spieler.CountDown < 59)
                                    {
                                        int px = (int)(Spieler.x * zx) + Spieler.dx;
                                        int py = (int)((Spieler.y + iGlobalHeight) * zy) + Spieler.dy;
                                        float pz = 0.0f;

                                        int iTileNr2 = 69 + Spieler.CountDown;
                                        visibleTiles[Index].TileIndex = iTileNr2;
                                        visibleTiles[Index].X = (int)px;
                                        visibleTiles[Index].Y = (int)py;
                                        visibleTiles[Index].Z = pz;
                                        visibleTiles[Index].Color = Color.White;
                                        ++Index;
                                    }

                                }

                                break;
                            }
                    }
                }


                // Origin of the small radar in pixels. Each board cell maps to 11 px from cell
                // (3,3). This uses tileHeight rather than zy, so the radar does not follow
                // zoomFactor.
                int iStoplightX = 190;
                // With iGlobalHeight 2, the radar origin y is 10 * tileHeight + 3.
                int iStoplightY = ((8+iGlobalHeight) * tileHeight) + 3;

                // Monster
                for (int idx = 0; idx < MonsterMax; ++idx)
                {
                    MonsterTyp Gegner = (MonsterTyp)Monster[idx];
                    switch (Gegner.Modus)
                    {
                        case 0:
                            {
                                int px = (int)(Gegner.x * zx) + Gegner.dx;
                                int py = (int)((Gegner.y + iGlobalHeight) * zy) + Gegner.dy;
                                float pz = 0.0f;

                                // The base monster tile leaves 12 tiles per Typ, and Wizard and
                                // Worluk replace it with their own ranges. For example, Typ 2 with
                                // dir 1 and Animat 2 gives 135 + 1 + 8 + 24 = 168. For Wizard,
                                // Animat / 2 halves the frame steps.
                                int iTileNr2 = 135 + Gegner.dir + Gegner.Animat * 4 + Gegner.Typ * 12;

                                if (Gegner.Typ == (int)MonsterType.Wizard)
                                {
                                    iTileNr2 = 176 + (Gegner.Animat / 2);
                                }

                                if (Gegner.Typ == (int)MonsterType.Worluk)
                                {
                                    iTileNr2 = 255 + Gegner.dir + Gegner.Animat * 4;
                                }

                                // The board sprite is hidden while StealthCtr is not 0, but the
                                // radar marker below is still added, so the radar can show a
                                // monster the board does not.
                                if (Gegner.StealthCtr == 0)
                                {
                                    visibleTiles[Index].TileIndex = iTileNr2;
                                    visibleTiles[Index].X = (int)px;
                                    visibleTiles[Index].Y = (int)py;
                                    visibleTiles[Index].Z = pz;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                }

                                // Radar marker for types below Wizard: tile 171 + Typ, placed 11
                                // px per cell from the radar origin. For example, a monster at
                                // cell (5,4) gives x = 190 + 2 * 11 = 212 and y = origin + 11.
                                if (Gegner.Typ < (int)MonsterType.Wizard)
                                {
                                    visibleTiles[Index].TileIndex = 171 + Gegner.Typ;
                                    visibleTiles[Index].X = iStoplightX + (Gegner.x - 3) * 11;
                                    visibleTiles[Index].Y = iStoplightY + (Gegner.y - 3) * 11;
                                    visibleTiles[Index].Z = pz;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                }


                                // Monster shot: tile 128 + fdir, positioned the same way as the
                                // player shot.
                                if (Gegner.fmode > 0)
                                {
                                    px = (int)(Gegner.fx * zx) + Gegner.fdx;
                                    py = (int)((Gegner.fy + iGlobalHeight) * zy) + Gegner.fdy;

                                    iTileNr2 = 128 + Gegner.fdir;
                                    visibleTiles[Index].TileIndex = iTileNr2;
                                    visibleTiles[Index].X = (int)px;
                                    visibleTiles[Index].Y = (int)py;
                                    visibleTiles[Index].Z = pz;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                }
                                break;
                            }
                        case 1:
                            {
                                // Modus 1: for CountDown below 29 the sprite is 99 + CountDown (99
                                // to 127). The radar marker is 173 + CountDown / 10, which gives
                                // 173 for 0 to 9, 174 for 10 to 19 and 175 for 20 to 28. From 29
                                // upward nothing is drawn.
                                if (Gegner.CountDown < 29)
                                {
                                    int px = (int)(Gegner.x * zx) + Gegner.dx;
                                    int py = (int)((Gegner.y + iGlobalHeight) * zy) + Gegner.dy;
                                    float pz = 0.0f;

                                    int iTileNr2 = 99 + Gegner.CountDown;
                                    visibleTiles[Index].TileIndex = iTileNr2;
                                    visibleTiles[Index].X = (int)px;
                                    visibleTiles[Index].Y = (int)py;
                                    visibleTiles[Index].Z = pz;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;

                                    visibleTiles[Index].TileIndex = 173 + Gegner.CountDown / 10;
                                    visibleTiles[Index].X = iStoplightX + (Gegner.x - 3) * 11;
                                    visibleTiles[Index].Y = iStoplightY + (Gegner.y - 3) * 11;
                                    visibleTiles[Index].Z = pz;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                }
                                break;
                            }
                        case 3:
                            {
                                // Modus 3: types from Wizard upward get a board tile, 122 for
                                // Worluk and 132 otherwise, and no radar mark. Lower types get
                                // only radar tile 173 and no board sprite.
                                if (Gegner.Typ >= (int)MonsterType.Wizard)
                                {
                                    int px = (int)(Gegner.x * zx) + Gegner.dx;
                                    int py = (int)((Gegner.y + iGlobalHeight) * zy) + Gegner.dy;
                                    float pz = 0.0f;

                                    int iTileNr2 = 132;
                                    if (Gegner.Typ == (int)MonsterType.Worluk)
                                    {
                                        iTileNr2 = 122;
                                    }

                                    visibleTiles[Index].TileIndex = iTileNr2;
                                    visibleTiles[Index].X = (int)px;
                                    visibleTiles[Index].Y = (int)py;
                                    visibleTiles[Index].Z = pz;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;
                                }
                                else
                                {
                                    visibleTiles[Index].TileIndex = 173;
                                    visibleTiles[Index].X = iStoplightX + (Gegner.x - 3) * 11;
                                    visibleTiles[Index].Y = iStoplightY + (Gegner.y - 3) * 11;
                                    visibleTiles[Index].Z = 0.0f;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;

                                }
                                break;
                            }
                    }
                }



                // Phases 9, 11 and 12 cover the top iRow rows across the board width with a tile
                // picture. Tile = 450 + iX + iY * 15 + 150 * iXX, so picture rows lie 15 tiles
                // apart and iXX picks a 150-tile block. For example, phase 12 with iX 3 and iY 1
                // gives 450 + 3 + 15 + 300 = 768.
                if (Phase == 9 || Phase == 11 || Phase == 12)
                {
                    int iRow = MAXY;
                    int iXX = 2;
                    if (Phase == 11)
                    {
                        iRow = 5;
                    }

                    // Phase 12 covers 10 rows for Dungeon 6 without bInternetHiScore, and 8 rows
                    // otherwise.
                    if (Phase == 12)
                    {
                        if (Dungeon == 6 && !bInternetHiScore)
                        {
                            iRow = 10;
                        }
                        else
                        {
                            iRow = 8;
                        }
                    }

                    // Phase 9 uses block 4. It covers 5 rows without a high score, 7 with an
                    // uncheated one, and all MAXY rows when bHighScoreReached and
                    // bHighScoreCheated are both set.
                    if (Phase == 9)
                    {
                        iXX = 4;
                        if (!bHighScoreReached)
                        {
                            iRow = 5;
                        }
                        else
                        {
                            if (!bHighScoreCheated)
                            {
                                iRow = 7;
                            }
                        }
                    }

                    for (int iX = 0; iX < MAXX; iX++)
                    {
                        for (int iY = 0; iY < iRow; ++iY)
                        {
                            float X = (int)(iX * zx);
                            float Y = (int)(iY * zy);

                            // Under bQuartett these rows move down a fixed 50 px instead of
                            // iGlobalHeight rows, so this offset does not scale with zoomFactor.
                            if (bQuartett)
                            {
                                Y += 50;
                            }
                            float Z = 0.0f;

                            int iTileNr2 = 450 + iX + iY * 15 + 150 * iXX;
                            visibleTiles[Index].TileIndex = iTileNr2;
                            visibleTiles[Index].X = X;
                            visibleTiles[Index].Y = Y;
                            visibleTiles[Index].Z = Z;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;
                        }
                    }
                }

                // With bWorlord set and iDoubleScore above 10, every other 20-round span (Round 0
                // to 19, 40 to 59, and so on) resets Index, dropping every tile collected so far.
                // Items appended after this block still appear. Above 80, windowed mode also
                // switches BackColor between black and blue on the same spans.
                if (bWorlord && iDoubleScore > 10)
                {
                    if (((Round / 20) % 2) == 0)
                    {
                        Index = 0;
                    }

                    if (iDoubleScore > 80)
                    {
                        if (!bFull)
                        {
                            if ((Round / 20) % 2 == 0)
                            {
                                this.BackColor = Color.Black;

                            }
                            else
                            {
                                this.BackColor = Color.Blue;
                            }
                        }
                    }
                }




                // With TEST above 0, MaxTilesOld keeps the largest count seen and each new peak is
                // reported. The count is taken before the pause, loading, high-score and
                // death-match tiles are added, so those are not included.
                if ((TEST > 0) && (MaxTilesOld < Index))
                {
                    MaxTilesOld = Index;
                    if (TEST > 0) Report("MaxTilesOld:" + MaxTilesOld);
                }

                // Pause marker: tiles 300 and 301 at the fixed pixels (0,0) and (32,0),
                // independent of zoom and iGlobalHeight.
                if (bPause)
                {
                    visibleTiles[Index].TileIndex = 300;
                    visibleTiles[Index].X = 0;
                    visibleTiles[Index].Y = 0;
                    visibleTiles[Index].Z = 0.0f;
                    visibleTiles[Index].Color = Color.White;
                    ++Index;

                    visibleTiles[Index].TileIndex = 301;
                    visibleTiles[Index].X = 32;
                    visibleTiles[Index].Y = 0;
                    visibleTiles[Index].Z = 0.0f;
                    visibleTiles[Index].Color = Color.White;
                    ++Index;
                }

                // Four tiles, 304 to 307, in a row from x 367 and one tileWidth apart, shown while
                // bInternetHiScoreLoading is set in phase 10 with iDoubleScore 0 and none of
                // bWorluk, bWizard or bWorlord.
                if (bInternetHiScoreLoading
                     && iDoubleScore == 0
                     && Phase == 10
                       && !bWorluk
                       && !bWizard
                        && !bWorlord)
                {
                    for (int X = 0; X < 4; X++)
                    {

                        visibleTiles[Index].TileIndex = 304 + X;
                        visibleTiles[Index].X = 367 + X * tileWidth;
                        visibleTiles[Index].Y = 0;
                        visibleTiles[Index].Z = 0.0f;
                        visibleTiles[Index].Color = Color.White;
                        ++Index;
                    }
                }

                // Once the list is loaded, in phase 10 outside bWorluk and bDeathMatch, the best
                // current player score is compared with WorldHiScore. The comparison and the
                // display only run from Dungeon 5 upward.
                if (bInternetHiScoreLoaded
                    && Phase == 10
                      && !bWorluk
                      && !bDeathMatch)
                {
                    // Score der Spieler testen
                    int iMaxPlayerScore = 0;
                    // Scores of 0 or less leave iMaxPlayerScore at 0.
                    for (int idx = 0; idx < PlayerMax; ++idx)
                    {
                        PlayerTyp Spieler = (PlayerTyp)Player[idx];
                        if (Spieler.Score > iMaxPlayerScore)
                        {
                            iMaxPlayerScore = Spieler.Score;
                        }
                    }

                    if (Dungeon >= 5)
                    {
                        // While is a found flag: once set, the next pass breaks, so the scan stops
                        // at the first of the 24 entries that iMaxPlayerScore beats, and
                        // maxscoreindex is the entry just before it. For example, list scores
                        // 5000, 4000, 3000 with a best player score of 3500 stop at entry 2, so
                        // entry 1 (4000) is shown with rank 2.
                        bool While = false;

                        int maxscoreindex = 0;
                        int maxscorescore = 0;
                        int maxscorechar1 = 26;
                        int maxscorechar2 = 26;
                        int maxscorechar3 = 26;


                        // Score aus Liste finden und anzeigen
                        for (int i = 0; i < 24; i++)
                        {
                            if (While)
                            {
                                break;
                            }

                            HiScoreTyp tmpTop10 = (HiScoreTyp)WorldHiScore[i];
                            if (iMaxPlayerScore > tmpTop10.Score)
                            {
                                maxscoreindex = i - 1;
                                While = true;
                            }
                        }


                        // If no entry is beaten, the last entry (23) is shown. Beating any entry
                        // sets bHighScoreReached, which stays set here and changes the row count
                        // of the phase 9 picture.
                        if (!While)
                        {
                            maxscoreindex = 23;
                        }
                        else
                        {
                            bHighScoreReached = true;
                        }



                        // maxscoreindex is -1 only when entry 0 is beaten. In that case rank 1 is
                        // shown with the player's own score, and the three initials keep their
                        // default of 26.
                        if (maxscoreindex >= 0)
                        {
                            HiScoreTyp recHiScore = (HiScoreTyp)WorldHiScore[maxscoreindex];

                            maxscorescore = recHiScore.Score;
                            maxscorechar1 = recHiScore.Char1;
                            maxscorechar2 = recHiScore.Char2;
                            maxscorechar3 = recHiScore.Char3;
                        }
                        else
                        {
                            maxscoreindex = 0;
                            maxscorescore = iMaxPlayerScore;
                        }








                        // Label tiles 308 to 310, starting at x 96 + 12, one tileWidth apart, at y
                        // 0.
                        for (int X = 0; X < 3; X++)
                        {

                            visibleTiles[Index].TileIndex = 308 + X;
                            visibleTiles[Index].X = 96 + X * tileWidth + 12;
                            visibleTiles[Index].Y = 0;
                            visibleTiles[Index].Z = 0.0f;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;
                        }

                        // Rank digits use base 53, the same as player 0's digits, and the rank is
                        // maxscoreindex + 1, from 1 to 24. The ones digit sits at x 216 with tile
                        // 254 11 px to its right, and ranks 10 and up add a tens digit 11 px to
                        // its left. For example, index 14 gives rank 15: tile 58 at 216 and tile
                        // 54 at 205. Y -1 places them one pixel above the top edge.
                        int iTileNr = 53;
                        int iWorldPlayerRank = 215 + 1;
                        int iWorldPlayerPos = -1;
                        int iLayerZ = 0;

                        visibleTiles[Index].TileIndex = iTileNr + (maxscoreindex + 1) % 10;
                        visibleTiles[Index].X = iWorldPlayerRank;
                        visibleTiles[Index].Y = iWorldPlayerPos;
                        visibleTiles[Index].Z = iLayerZ;
                        visibleTiles[Index].Color = Color.White;
                        ++Index;





                        visibleTiles[Index].TileIndex = 254;
                        visibleTiles[Index].X = (iWorldPlayerRank + 1 * 11);
                        visibleTiles[Index].Y = iWorldPlayerPos;
                        visibleTiles[Index].Z = iLayerZ;
                        visibleTiles[Index].Color = Color.White;
                        ++Index;


                        if (maxscoreindex > 8)
                        {
                            visibleTiles[Index].TileIndex = iTileNr + (maxscoreindex + 1) / 10;
                            visibleTiles[Index].X = iWorldPlayerRank - 1 * 11;
                            visibleTiles[Index].Y = iWorldPlayerPos;
                            visibleTiles[Index].Z = iLayerZ;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;
                        }



                        // The score's rightmost tile sits 2 * tileWidth + 11 px right of the rank
                        // digit, and its digits follow the same right-to-left scheme as the player
                        // scores.
                        iWorldPlayerRank += 2 * tileWidth + 11;
                        visibleTiles[Index].TileIndex = iTileNr;
                        visibleTiles[Index].X = iWorldPlayerRank;
                        visibleTiles[Index].Y = iWorldPlayerPos;
                        visibleTiles[Index].Z = iLayerZ;
                        visibleTiles[Index].Color = Color.White;
                        ++Index;

                        if (maxscorescore > 0)
                        {
                            visibleTiles[Index].TileIndex = iTileNr;
                            visibleTiles[Index].X = iWorldPlayerRank - 1 * 11;
                            visibleTiles[Index].Y = iWorldPlayerPos;
                            visibleTiles[Index].Z = iLayerZ;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;

                            visibleTiles[Index].TileIndex = iTileNr + maxscorescore / 100 % 10;
                            visibleTiles[Index].X = iWorldPlayerRank - 2 * 11;
                            visibleTiles[Index].Y = iWorldPlayerPos;
                            visibleTiles[Index].Z = iLayerZ;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;

                            if (maxscorescore > 999)
                            {
                                visibleTiles[Index].TileIndex = iTileNr + maxscorescore / 1000 % 10;
                                visibleTiles[Index].X = iWorldPlayerRank - 3 * 11;
                                visibleTiles[Index].Y = iWorldPlayerPos;
                                visibleTiles[Index].Z = iLayerZ;
                                visibleTiles[Index].Color = Color.White;
                                ++Index;

                                if (maxscorescore > 9999)
                                {
                                    visibleTiles[Index].TileIndex = iTileNr + maxscorescore / 10000 % 10;
                                    visibleTiles[Index].X = iWorldPlayerRank - 4 * 11;
                                    visibleTiles[Index].Y = iWorldPlayerPos;
                                    visibleTiles[Index].Z = iLayerZ;
                                    visibleTiles[Index].Color = Color.White;
                                    ++Index;

                                    if (maxscorescore > 99999)
                                    {
                                        visibleTiles[Index].TileIndex = iTileNr + maxscorescore / 100000 % 10;
                                        visibleTiles[Index].X = iWorldPlayerRank - 5 * 11;
                                        visibleTiles[Index].Y = iWorldPlayerPos;
                                        visibleTiles[Index].Z = iLayerZ;
                                        visibleTiles[Index].Color = Color.White;
                                        ++Index;
                                    }
                                }
                            }
                        }



                        // Three initials as tiles 315 + Char, 11 px apart, starting 20 px right of
                        // the score anchor at y 0. A negative Char adds nothing in that place.
                        int iTmp = 315;

                        if (maxscorechar1 >= 0)
                        {
                            visibleTiles[Index].TileIndex = iTmp + maxscorechar1;
                            visibleTiles[Index].X = iWorldPlayerRank + 1 * 11 + 9;
                            visibleTiles[Index].Y = iWorldPlayerPos + 1;
                            visibleTiles[Index].Z = iLayerZ;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;
                        }

                        if (maxscorechar2 >= 0)
                        {
                            visibleTiles[Index].TileIndex = iTmp + maxscorechar2;
                            visibleTiles[Index].X = iWorldPlayerRank + 2 * 11 + 9;
                            visibleTiles[Index].Y = iWorldPlayerPos + 1;
                            visibleTiles[Index].Z = iLayerZ;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;
                        }

                        if (maxscorechar3 >= 0)
                        {
                            visibleTiles[Index].TileIndex = iTmp + maxscorechar3;
                            visibleTiles[Index].X = iWorldPlayerRank + 3 * 11 + 9;
                            visibleTiles[Index].Y = iWorldPlayerPos + 1;
                            visibleTiles[Index].Z = iLayerZ;
                            visibleTiles[Index].Color = Color.White;
                            ++Index;
                        }




                    }
                }

                // Death-match label: tiles 437 to 440, starting at x 5 * tileWidth + 12, one
                // tileWidth apart, at y 0.
                if (bDeathMatch)
                {
                    int iWorldPlayerRank = 5 * tileWidth + 12;


                    for (int X = 0; X < 4; X++)
                    {

                        visibleTiles[Index].TileIndex = 437 + X;
                        visibleTiles[Index].X = iWorldPlayerRank + X * tileWidth;
                        visibleTiles[Index].Y = 0;
                        visibleTiles[Index].Z = 0.0f;
                        visibleTiles[Index].Color = Color.White;
                        ++Index;
                    }
                }


                // The hand-over runs in a fixed order: ClearTiles, then one AddTile per kept
                // entry, then FlushTiles.
                ClearTiles();

                if (Index >= max)
                {
                    Index = max;
                }

                for (int i = 0; i < Index; ++i)
                {
                    // Entries with TileIndex 0 or below are skipped, so tile 0 is never drawn. X,
                    // Y and Z are truncated to int for AddTile.
                    if (visibleTiles[i].TileIndex > 0)
                    {
                        AddTile((int)visibleTiles[i].X, (int)visibleTiles[i].Y, (int)visibleTiles[i].Z,
                            visibleTiles[i].TileIndex);
                    }
                }

                FlushTiles();
            }
            catch (Exception e)
            {
                // Every exception is swallowed, and it is reported together with DebugPhase only
                // when DETAIL is above 2 and TEST is above 0. A throw while tiles are being
                // collected skips ClearTiles, AddTile and FlushTiles for this call.
                if (DETAIL > 2 && TEST > 0)
                {
                    Report("Ex  UpdVisTil:" + DebugPhase + ":" + e.Message);
                }
            }
        }
        #endregion
    }
}
